/*
 * One carousel item for a paint or disk. SetData fills the labels and loads the icon. Update
 * scales and fades the item by its distance from the carousel centre. On mouse release, only the
 * centred item enables its button and previews its colour or disk. Select stores the state on
 * UIStylingWindow and raises StylingDialogShow with the part.
 */
using UnityEngine;
using System.Collections;
using CyroNor;
using CyroNor.Utils;
using CyroNor.TunerLife;
using Debug = CyroNor.Debug;

public enum StylingState
{
	Disks,
	Vinyls,
	Paints
}

public class UIStylingItem : MonoBehaviour {

	public UILabel labelName;
	public UILabel labelPrice;
	public UITexture texture;
	public UIButton button;
	public GameObject bought;
	public Transform scale;
	
	public DC_ShopPart shopItem;
	
	private const string IMAGE_PATH = "%model%.png";
	
	private StylingState state;
	private string iconName;
	
	private UIWidget widget;
	private UIButton buttonBox;
    private UIWidget mButtonWidget;

	
	public void SetData(DC_ShopPart part, StylingState state)
	{
		widget = GetComponent<UIWidget>();
		button.enabled = false;
		shopItem = part;
		this.state = state;
		labelName.text = shopItem.name;
		labelPrice.text = TextUtil.GetPrice(shopItem.attrs);
		// The GameObject is named after its price plus 1000, so priceEU 250 names it 1250.
		name = (1000 + shopItem.attrs.priceEU).ToString();
        mButtonWidget = button.GetComponent<UIWidget>();
		
		if (shopItem.icon!=null) {
			texture.mainTexture = shopItem.icon;
		} else {
			if (state == StylingState.Paints) {
				// Icons load from AppConfig.ClientPath, so colour 7 loads colors/color7.png.
				iconName = "colors/color" + shopItem.attrs.colorID;
			}
			if (state == StylingState.Disks) {
				iconName = "disks/wheel" + shopItem.attrs.diskID;
			}
			
			LoadItemImage();
		}
	}
	
	void LoadItemImage()
	{
		string url = AppConfig.ClientPath + IMAGE_PATH.Replace("%model%", iconName);
		ImageLoader.Load(url, texture, true);
	}
	
	/// <summary>
	/// On success, the loaded texture is sized to the image and cached on shopItem; on failure the
	/// url is logged.
	/// </summary>
	IEnumerator WaitForLoadTexture(string url, UITexture uiTexture)
    {
    	WWW loader = new WWW(url);
    	yield return loader;
		
		if (loader.error == null)
		{
			Texture2D texture = new Texture2D(2,2);
			loader.LoadImageIntoTexture(texture);
			loader.Dispose();
			uiTexture.mainTexture = texture;
			uiTexture.width = texture.width;
			uiTexture.height = texture.height;
			shopItem.icon = texture;
		}
		else
		{
			Debug.Log(new string[] {"Error shopItem loader :" + url});
		}

    }
	
	public void Select()
	{
		UIStylingWindow.state = state;
		GameEventDispatcher.GameEvent(ClientEvent.StylingDialogShow, shopItem);
	}

	void Update()
	{
        if (!UIStyling.show)
        {
            return;
        }

		if (Input.GetMouseButtonUp(0))
		{
			// Both sides are rounded to whole units: an item at local x -240 matches a spring
			// target of 240.
			if ((int)((-transform.localPosition.x)+0.5f) == (int)(transform.parent.parent.GetComponent<SpringPanel>().target.x+0.5f))
			{
				if (state == StylingState.Paints)
				{
					GameEventDispatcher.GameEvent(ClientEvent.StylingColorView, shopItem.attrs.colorID);
				}
				if (state == StylingState.Disks)
				{
					GameEventDispatcher.GameEvent(ClientEvent.StylingDiskView, shopItem.attrs.diskID);
					if (bought.activeSelf)
					{
						// A disk that is already owned is fitted at once; UIStyling skips the
						// request if it is already fitted.
						GameEventDispatcher.GameEvent(ClientEvent.StylingDiskSet, shopItem.attrs.diskID);
					}
				}
				button.enabled = true;
			}
			else
			{
				button.enabled = false;
			}
		}
		
		float x = transform.parent.parent.localPosition.x + transform.localPosition.x;
		// The scale drops by a quarter for every 180 units from the centre and stops at 0.3 from
		// 504 units on. At x = 180 it is 0.75.
		float per = 1 - Mathf.Abs(x) / 180f * 0.25f;
		if (per < 0.3f) per = 0.3f;
		scale.localScale = new Vector3(per, per, 1);
		float delta = 1 - per;
		float dist = 360;
		if (x > 0)
		{
			dist = -dist;
		}
		// Items are pulled toward the centre by delta squared times 360: at a scale of 0.75 the
		// shift is 22.5.
		scale.localPosition = new Vector3(delta * delta * dist, 0, 0);

		widget.alpha = per;
        // The button fades in between per 0.8 and 0.9, so 0.85 gives an alpha of 0.5.
        mButtonWidget.alpha = per > 0.9f ? 1f : Mathf.Max(0, (per - 0.8f) / (0.1f));
	}

}
