/*
 * Shows one floating money label by setting its text and restarting every TweenAlpha on the object
 * from its first frame.
 */
using UnityEngine;
using CyroNor.Utils;

public class UIBubbleItem : MonoBehaviour
{
	public UILabel labelValue;
	
	public void Show(string value)
	{
		labelValue.text = value;
		TweenAlpha[] tweens = GetComponents<TweenAlpha>();
		foreach (TweenAlpha ta in tweens)
		{
			ta.PlayForward();
			ta.ResetToBeginning();
		}
	}
}
