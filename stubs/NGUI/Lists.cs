// Stand-in for NGUI's layout and scrolling (UIGrid, UIScrollView, SpringPanel): they place and move transforms, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	// Lays the active children out one cell apart, in child order (or by name), keeping their z.
	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf)
				list.Add(t);
		}
		if (sorting == Sorting.Alphabetic)
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < list.Count; ++i)
		{
			float z = list[i].localPosition.z;
			list[i].localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * i, 0f, z) : new Vector3(0f, -cellHeight * i, z);
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public Vector3 currentMomentum = Vector3.zero;

	Vector3 mStartPosition;
	Vector2 mStartOffset;

	void Awake()
	{
		mStartPosition = transform.localPosition;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			mStartOffset = panel.clipOffset;
	}

	// Scrolls back to where the view started.
	public void ResetPosition()
	{
		currentMomentum = Vector3.zero;
		transform.localPosition = mStartPosition;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			panel.clipOffset = mStartOffset;
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;

	// Moves the scrolled panel to the target in one step (clip offset following), then rests.
	void Update()
	{
		Vector3 before = transform.localPosition;
		transform.localPosition = target;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			panel.clipOffset = new Vector2(panel.clipOffset.x - (target.x - before.x), panel.clipOffset.y - (target.y - before.y));
		enabled = false;
	}
}
