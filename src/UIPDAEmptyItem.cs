using UnityEngine;

/// <summary>
/// A blank cell that pads a friends grid to full rows.
/// </summary>
public class UIPDAEmptyItem : MonoBehaviour
{
	public UISprite backgroundSprite;
}
