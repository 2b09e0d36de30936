/*
 * Lets the player paint onto a UI texture with the mouse while the graffiti screen is open. Each
 * frame Update raycasts the cursor onto the texture's layer and moves the brush marker to the hit.
 * It then reads colour and width from the graffiti controls and, while the button is held, passes
 * this frame's and last frame's pixel positions to Brush. PaintLine blends a soft-edged stroke
 * along that segment into the texture's pixels, and Brush uploads the result.
 */
using UnityEngine;

public class Painter : MonoBehaviour
{
	[System.Serializable]
	public class BrushTool
	{
		public float width = 10;
		public float hardness = 2;
		/// <summary>
		/// Update derives width as the slider value times widthMax plus widthMin, so a slider value
		/// of 0.5 gives 0.5 * 40 + 3 = 23.
		/// </summary>
		public int widthMin = 3;
		public int widthMax = 40;
	}

	public enum Samples
	{
		None,
		Samples2,
		Samples4,
		Samples8,
		Samples16,
		Samples32,
		RotatedDisc
	}

	public Camera cam;
	public Samples antiAlias = Samples.Samples4;
	public Transform objBrush;
	public UITexture texture;
	public Color color = Color.white;

	public BrushTool brush = new BrushTool();

	/// <summary>
	/// Positions measured in pixels from the texture's corner; a zero preDrag means there is no
	/// previous point.
	/// </summary>
	Vector2 dragStart;
	Vector2 dragEnd;
	Vector2 preDrag;
	Texture2D baseTex;

	UIGraffiti graffiti;

	void Start()
	{
		graffiti = FindObjectOfType<UIGraffiti>();
	}

	void Update()
	{
		if (graffiti == null || !graffiti.show)
			return;

		// Only colliders on the texture's layer are hit; with the cursor off them the frame
		// returns before any drag state changes.
		LayerMask mask = 1 << texture.gameObject.layer;
		if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.PositiveInfinity, mask))
		{
			objBrush.position = hit.point;
		}
		else
		{
			return;
		}

		// Cleared every frame, so whenever the button is not held preDrag ends the frame as zero
		// and the next press starts a new stroke instead of joining the last one.
		dragStart = Vector2.zero;
		dragEnd = Vector2.zero;
		baseTex = (Texture2D)texture.mainTexture;
		color = graffiti.spray.color;
		brush.width = graffiti.slider.value * brush.widthMax + brush.widthMin;

		if (Input.GetMouseButtonDown(0))
		{
			// Adding half the widget size moves the origin from the centre to the corner, so local
			// x -50 on a 200-wide widget gives pixel 50.
			dragStart.x = objBrush.localPosition.x + texture.width / 2;
			dragStart.y = objBrush.localPosition.y + texture.height / 2;
			dragEnd = dragStart;
			preDrag = dragStart;
		}

		if (Input.GetMouseButton(0))
		{
			dragEnd.x = objBrush.localPosition.x + texture.width / 2;
			dragEnd.y = objBrush.localPosition.y + texture.height / 2;
			// Joins this frame's point to last frame's, so fast moves still leave a continuous
			// line; on the press frame both are equal and a dot is drawn.
			Brush(dragEnd, preDrag);
		}

		if (Input.GetMouseButtonUp(0))
		{
			dragStart = Vector2.zero;
			dragEnd = Vector2.zero;
		}

		preDrag = dragEnd;
	}

	void Brush(Vector2 p1, Vector2 p2)
	{
		// A zero previous point means the stroke has just started, so the segment collapses to a
		// dot at p1.
		if (p2 == Vector2.zero)
			p2 = p1;

		PaintLine(p1, p2, brush.width, color, brush.hardness, baseTex);
		// SetPixels changes only the CPU copy, and Apply uploads it so the widget shows the
		// stroke.
		baseTex.Apply();
	}

	/// <summary>
	/// Paint line to image texture.
	/// </summary>
	/// <param name="from">Position from</param>
	/// <param name="to">Position to</param>
	/// <param name="rad">Brush diameter</param>
	/// <param name="col">Brush color</param>
	/// <param name="hardness">Brush hardness</param>
	/// <param name="tex">texture</param>
	Texture2D PaintLine(Vector2 from, Vector2 to, float rad, Color col, float hardness, Texture2D tex)
	{
		float drawDistance = rad * 2;
		float distanceToStop = rad;

		// Bounding box of the segment, widened by rad on every side and clamped to the texture, so
		// only reachable pixels are read and written.
		float startY = Mathf.Clamp(Mathf.Min(from.y, to.y) - distanceToStop, 0, tex.height);
		float startX = Mathf.Clamp(Mathf.Min(from.x, to.x) - distanceToStop, 0, tex.width);

		float endY = Mathf.Clamp(Mathf.Max(from.y, to.y) + distanceToStop, 0, tex.height);
		float endX = Mathf.Clamp(Mathf.Max(from.x, to.x) + distanceToStop, 0, tex.width);

		float width = endX - startX;
		float height = endY - startY;

		float rr = rad * rad;
		// Pixels up to rad + 1 from the segment are blended, which is one pixel past the radius,
		// where the falloff is already near zero.
		float tt = (rad + 1) * (rad + 1);

		// c holds the box row by row, so index y * width + x addresses column x of row y.
		Color[] c = tex.GetPixels((int)startX, (int)startY, (int)width, (int)height);
		Vector2 curPos = new Vector2(startX, startY);

		for (int y = 0; y < (int)height; y++)
		{
			for (int x = 0; x < (int)width; x++)
			{
				Vector2 p = new Vector2(x, y) + curPos;
				// Distance is measured from the pixel's centre, not its corner.
				Vector2 t = p + new Vector2(0.5f, 0.5f);
				float f = (t - NearestPointStrict(from, to, t)).sqrMagnitude;
				if (f <= tt)
				{
					// Hardness scales the falloff, and Color.Lerp clamps its factor to 1. With
					// hardness 2, a falloff of 0.943 on the segment gives full colour there.
					f = GaussFalloff(Mathf.Sqrt(f), rad) * hardness;

					Color color;
					if (f > 0)
					{
						color = Color.Lerp(c[y * (int)width + x], col, f);
					}
					else
					{
						color = c[y * (int)width + x];
					}

					c[y * (int)width + x] = color;
				}
			}
		}

		tex.SetPixels((int)curPos.x, (int)curPos.y, (int)width, (int)height, c);
		return tex;
	}

	void AddP(System.Collections.Generic.List<Vector2> tmpList, Vector2 p, float ix, float iy)
	{
		float x = p.x + ix;
		float y = p.y + iy;

		tmpList.Add(new Vector2(x, y));
	}

	Vector2[] Sample(Vector2 p)
	{
		System.Collections.Generic.List<Vector2> tmpList = new System.Collections.Generic.List<Vector2>(32);
		switch (antiAlias)
		{
			case Samples.None:
				AddP(tmpList, p, 0.5f, 0.5f);
				break;

			case Samples.Samples2:
				AddP(tmpList, p, 0.25f, 0.5f);
				AddP(tmpList, p, 0.75f, 0.5f);
				break;

			case Samples.Samples4:
				AddP(tmpList, p, 0.25f, 0.5f);
				AddP(tmpList, p, 0.75f, 0.5f);
				AddP(tmpList, p, 0.5f, 0.25f);
				AddP(tmpList, p, 0.5f, 0.75f);
				break;

			case Samples.Samples8:
				AddP(tmpList, p, 0.25f, 0.5f);
				AddP(tmpList, p, 0.75f, 0.5f);
				AddP(tmpList, p, 0.5f, 0.25f);
				AddP(tmpList, p, 0.5f, 0.75f);
				AddP(tmpList, p, 0.25f, 0.25f);
				AddP(tmpList, p, 0.75f, 0.25f);
				AddP(tmpList, p, 0.25f, 0.75f);
				AddP(tmpList, p, 0.75f, 0.75f);
				break;

			case Samples.Samples16:
				AddP(tmpList, p, 0.0f, 0.0f);
				AddP(tmpList, p, 0.3f, 0.0f);
				AddP(tmpList, p, 0.7f, 0.0f);
				AddP(tmpList, p, 1.0f, 0.0f);

				AddP(tmpList, p, 0.0f, 0.3f);
				AddP(tmpList, p, 0.3f, 0.3f);
				AddP(tmpList, p, 0.7f, 0.3f);
				AddP(tmpList, p, 1.0f, 0.3f);

				AddP(tmpList, p, 0.0f, 0.7f);
				AddP(tmpList, p, 0.3f, 0.7f);
				AddP(tmpList, p, 0.7f, 0.7f);
				AddP(tmpList, p, 1.0f, 0.7f);

				AddP(tmpList, p, 0.0f, 1.0f);
				AddP(tmpList, p, 0.3f, 1.0f);
				AddP(tmpList, p, 0.7f, 1.0f);
				AddP(tmpList, p, 1.0f, 1.0f);
				break;

			case Samples.Samples32:
				AddP(tmpList, p, 0.0f, 0.0f);
				AddP(tmpList, p, 1.0f, 0.0f);
				AddP(tmpList, p, 0.0f, 1.0f);
				AddP(tmpList, p, 1.0f, 1.0f);

				AddP(tmpList, p, 0.2f, 0.2f);
				AddP(tmpList, p, 0.4f, 0.2f);
				AddP(tmpList, p, 0.6f, 0.2f);
				AddP(tmpList, p, 0.8f, 0.2f);

				AddP(tmpList, p, 0.2f, 0.4f);
				AddP(tmpList, p, 0.4f, 0.4f);
				AddP(tmpList, p, 0.6f, 0.4f);
				AddP(tmpList, p, 0.8f, 0.4f);

				AddP(tmpList, p, 0.2f, 0.6f);
				AddP(tmpList, p, 0.4f, 0.6f);
				AddP(tmpList, p, 0.6f, 0.6f);
				AddP(tmpList, p, 0.8f, 0.6f);

				AddP(tmpList, p, 0.2f, 0.8f);
				AddP(tmpList, p, 0.4f, 0.8f);
				AddP(tmpList, p, 0.6f, 0.8f);
				AddP(tmpList, p, 0.8f, 0.8f);

				AddP(tmpList, p, 0.5f, 0.0f);
				AddP(tmpList, p, 0.5f, 1.0f);
				AddP(tmpList, p, 0.0f, 0.5f);
				AddP(tmpList, p, 1.0f, 0.5f);
				AddP(tmpList, p, 0.5f, 0.5f);
				break;
			case Samples.RotatedDisc:
				AddP(tmpList, p, 0.0f, 0.0f);
				AddP(tmpList, p, 1.0f, 0.0f);
				AddP(tmpList, p, 0.0f, 1.0f);
				AddP(tmpList, p, 1.0f, 1.0f);

				Vector2 center = new Vector2(p.x + 0.5f, p.y + 0.5f);

				AddP(tmpList, center, 0.258f, 0.965f);
				AddP(tmpList, center, -0.965f, -0.258f);
				AddP(tmpList, center, 0.965f, 0.258f);
				AddP(tmpList, center, 0.258f, -0.965f);
				break;
			default:
				break;
		}

		return tmpList.ToArray();
	}

	Vector2 NearestPointStrict(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
	{
		Vector2 fullDirection = lineEnd - lineStart;
		// When both ends are equal the segment is a single dot, its own nearest point (its
		// direction would be NaN).
		if (fullDirection == Vector2.zero)
			return lineStart;
		Vector2 lineDirection = Normalize(fullDirection);
		// Projects the point onto the unit direction and clamps the distance along it to the
		// segment length. For example, start (0,0), end (10,0) and point (15,3) give 15, clamped
		// to 10, so the result is (10,0).
		float closestPoint = Vector2.Dot(point - lineStart, lineDirection) / Vector2.Dot(lineDirection, lineDirection);
		return lineStart + Mathf.Clamp(closestPoint, 0, fullDirection.magnitude) * lineDirection;
	}


	float GaussFalloff(float distance, float inRadius)
	{
		// 360 raised to -(d/r)^2.5 - 0.01: d = 0 gives about 0.943 and d = r about 0.0026.
		return Mathf.Clamp01(Mathf.Pow(360, -Mathf.Pow(distance / inRadius, 2.5f) - 0.01f));
	}

	Vector2 Normalize(Vector2 p)
	{
		float mag = p.magnitude;
		// A zero vector would divide by zero; NearestPointStrict returns before calling this in
		// that case.
		return p / mag;
	}
}
