/*
 * One gadget button; UIGadgets matches stringID to the inventory and shows the count here.
 */
using UnityEngine;

public class UIGadgetButton : MonoBehaviour
{
	public string stringID;
	public UILabel labelCount;
	public Transform rootSaleIcon;

	public void SetData(DC_ShopGadget data)
	{
		if(labelCount != null)
		{
			labelCount.text = data.amount.ToString();
		}
	}
}
