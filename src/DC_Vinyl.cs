/*
 * Vinyl design data: a vinyl id, view parameters and a list of stickers, each with a position and
 * a six-value matrix; only DC_Vinyl derives from DataClass, and the other classes are filled
 * through its nested parsing.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DC_Vinyl : DataClass
{
	public int carVinylID;
	public DC_VinylParams carVinylParams;
	public List<DC_VinylSticker> list;
}

/// <summary>
/// Vinyl sticker: id, colour, position and transform.
/// </summary>
[Serializable]
public class DC_VinylSticker
{
	public string stringID;
	public int id;
	public double color;
	public int index;
	public int vinylID;
	public DC_VinylPosition position;
	public DC_VinylMatrix matrix;
}

[Serializable]
public class DC_VinylPosition
{
       public float x;
       public float y;
       public float z;
}

[Serializable]
public class DC_VinylMatrix
{
       public float a;
       public float b;
       public float c;
       public float d;
       public float tx;
       public float ty;
}

[Serializable]
public class DC_VinylParams
{
	/// <summary>
	/// Four groups: Side, Angle and Close each hold field of view, angle, scale, a three-axis
	/// translation and a two-axis shift; Race holds only scale and offset on two axes.
	/// </summary>
	public float vinylSideFOV;
	public float vinylSideAngle;
	public float vinylSideScale;
	public float vinylSideTranslateX;
	public float vinylSideTranslateY;
	public float vinylSideTranslateZ;
	public float vinylSideShiftX;
	public float vinylSideShiftY;
	public float vinylAngleFOV;
	public float vinylAngleAngle;
	public float vinylAngleScale;
	public float vinylAngleTranslateX;
	public float vinylAngleTranslateY;
	public float vinylAngleTranslateZ;
	public float vinylAngleShiftX;
	public float vinylAngleShiftY;
	public float vinylCloseFOV;
	public float vinylCloseAngle;
	public float vinylCloseScale;
	public float vinylCloseTranslateX;
	public float vinylCloseTranslateY;
	public float vinylCloseTranslateZ;
	public float vinylCloseShiftX;
	public float vinylCloseShiftY;
	public float vinylRaceScaleX;
	public float vinylRaceScaleY;
	public float vinylRaceOffsetX;
	public float vinylRaceOffsetY;
}
