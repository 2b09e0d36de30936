// Stand-in for NGUI's widgets and panels (UIRect, UIWidget, UILabel, UISprite, UI2DSprite, UITexture, UIPanel, UIAtlas, UICamera): they keep their state, nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	// Bottom-left, top-left, top-right, bottom-right, around the widget's centre.
	public Vector3[] worldCorners
	{
		get
		{
			float x = width * 0.5f, y = height * 0.5f;
			return new Vector3[] { transform.TransformPoint(new Vector3(-x, -y, 0f)), transform.TransformPoint(new Vector3(-x, y, 0f)),
				transform.TransformPoint(new Vector3(x, y, 0f)), transform.TransformPoint(new Vector3(x, -y, 0f)) };
		}
	}
}

// Nothing is drawn: a label that shows a new text, or comes into view with one, prints it, as the player would read it.
public class UILabel : UIWidget
{
	string mText = "";

	void OnEnable()
	{
		if (!string.IsNullOrEmpty(mText))
		{
			Print(mText);
		}
	}

	void Print(string value)
	{
		Debug.Log("[UILabel] " + (transform.parent != null ? transform.parent.name + "/" : "") + name + ": " + value);
	}

	public string text
	{
		get { return mText; }
		set
		{
			if (value != mText && !string.IsNullOrEmpty(value) && gameObject.activeInHierarchy)
			{
				Print(value);
			}
			mText = value;
		}
	}
}

public class UISprite : UIWidget
{
	public string spriteName;
	public float fillAmount = 1f;
}

public class UI2DSprite : UIWidget
{
	public Sprite sprite2D;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	public Vector2 clipOffset;
	// Centre x, y and size z, w of the clipped area; a zero size clips nothing.
	public Vector4 baseClipRegion;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	bool clipped
	{
		get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; }
	}

	public Vector2 GetViewSize()
	{
		return clipped ? new Vector2(baseClipRegion.z, baseClipRegion.w) : new Vector2(Screen.width, Screen.height);
	}

	// Whether any part of the widget lies inside the clipped area (in the panel's own space).
	public bool IsVisible(UIWidget w)
	{
		if (!w.gameObject.activeInHierarchy || w.alpha <= 0f)
			return false;
		if (!clipped)
			return true;
		float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
		foreach (Vector3 corner in w.worldCorners)
		{
			Vector3 p = transform.InverseTransformPoint(corner);
			minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
			minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
		}
		float cx = baseClipRegion.x + clipOffset.x, cy = baseClipRegion.y + clipOffset.y;
		float hx = baseClipRegion.z * 0.5f, hy = baseClipRegion.w * 0.5f;
		return maxX >= cx - hx && minX <= cx + hx && maxY >= cy - hy && minY <= cy + hy;
	}
}

public class UIAtlas : MonoBehaviour
{
	public UIAtlas replacement;
}

public class UICamera : MonoBehaviour
{
	// The camera of the scene's first active UI camera (NGUI sets it to the one handling the current touch).
	public static Camera currentCamera
	{
		get
		{
			UICamera ui = FindObjectOfType<UICamera>();
			return ui != null ? ui.GetComponent<Camera>() : null;
		}
	}
}
