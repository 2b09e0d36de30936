/*
 * On BubbleShow, moves the gain or loss bubble onto the given pivot and shows the amount.
 */
using UnityEngine;

public class UIBubbles : GameEvent
{
	public UIBubbleItem positive;
	public UIBubbleItem negative;
	
	

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.BubbleShow:
			// Args are an int amount, then a Transform. Zero or less goes to the negative bubble,
			// whose text carries only the number's own minus sign.
			int money = (int)args[0];
			Transform pivot = (Transform)args[1];
			if (money > 0)
			{
				positive.transform.position = pivot.position;
				positive.Show("+" + money);
			}
			else
			{
				negative.transform.position = pivot.position;
				negative.Show(money.ToString());
			}
			break;
		}
	}
}
