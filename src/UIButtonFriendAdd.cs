/*
 * An invite slot button that hides itself at Start unless Init, which sets its localized label,
 * ran before Start.
 */
using UnityEngine;

public class UIButtonFriendAdd : MonoBehaviour
{
	public UILabel label;
    public UISprite backgroundSprite;
	private bool inited;
	
	private void Start()
	{
		if(inited) return;
		// прятать
		gameObject.SetActive(false);
	}

	public void Init()
	{
		inited = true;
		label.text = CyroNor.Utils.LocaleManager.GetString("FRIENDS_LIST_INVITE");
	}

	
}
