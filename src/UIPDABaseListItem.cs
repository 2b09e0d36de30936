using UnityEngine;

/// <summary>
/// A friend's cell in a list row. Its selection shows the select mark and is written to the
/// controller's cell for the friend, which is what the list sends and what a reused row shows.
/// </summary>
public class UIPDABaseListItem : MonoBehaviour
{
	public UISprite backgroundSprite;
	public GameObject buttonSelect;

	public DC_User user;
	public UIPDABaseListController controller;

	private bool mSelected;

	public bool selected
	{
		get { return mSelected; }
		set
		{
			mSelected = value;
			if (buttonSelect != null)
				buttonSelect.SetActive(value);
			if (controller != null)
			{
				PDAUserCell cell = controller.FindUserCell(user);
				if (cell != null)
					cell.selected = value;
			}
		}
	}
}
