/*
 * Static helpers for cloning objects under a parent, emptying a transform's children, parsing
 * strings and XML attributes, formatting seconds as hh:mm:ss, and turning world points into pixel
 * offsets from the screen center.
 */
using UnityEngine;
using System;
using System.Xml;

public class Lib : MonoBehaviour {

static Transform mTempContainer;

public static GameObject AddObject( GameObject obj, Transform parent ) {
	return AddObject( obj, parent, false );
}

public static GameObject AddObject( GameObject obj, Transform parent, bool active ) {
	GameObject newGameObject = Instantiate( obj );  
	// Assigning parent this way keeps the world position, so local position, rotation and scale
	// are then reset to place the copy exactly at the parent's origin.
	newGameObject.transform.parent = parent;
	newGameObject.transform.localPosition = Vector3.zero;
	newGameObject.transform.localRotation = Quaternion.identity ;
	newGameObject.transform.localScale = Vector3.one;
	// active can only switch the copy on; with false, the copy keeps the active state it cloned
	// from the source.
	if ( active )
		newGameObject.gameObject.SetActive( true );
	return newGameObject;
}

public static T AddObject<T>( T obj, Transform parent ) where T : Component {
	return AddObject<T>( obj, parent, false );
}

public static T AddObject<T>( T obj, Transform parent, bool active ) where T : Component {
	GameObject newGameObject = Instantiate( obj.gameObject );  
	newGameObject.transform.parent = parent;
	newGameObject.transform.localPosition = Vector3.zero;
	newGameObject.transform.localRotation = Quaternion.identity;
	newGameObject.transform.localScale = Vector3.one;
	if ( active )
		newGameObject.gameObject.SetActive( true );
	return newGameObject.GetComponent<T>();
}

public static void RemoveObjects( Transform root ) {
	if ( root == null ) return;
	
	if ( mTempContainer == null ) {
		GameObject go = new GameObject( "_temp_" );
		DontDestroyOnLoad( go );
		mTempContainer = go.transform;
	}
	
	// Destroy takes effect at end of frame, so each child is reparented at once; this drops
	// childCount and lets the loop end, and hiding the child stops it drawing in the meantime.
	while( root.childCount > 0 ) {
		Transform go = root.GetChild( 0 );	
		go.gameObject.SetActive( false );
		go.parent = mTempContainer;
		GameObject.Destroy( go.gameObject );
	}
}

public static string[] ParseStr( string data, string split ) {
    if( data == null ) data = string.Empty;
	return data.Split( new string[]{split}, StringSplitOptions.None );
}

public static int StrToInt( string str ) {
	// Only the empty string is special-cased; Convert.ToInt32 returns 0 for null and throws
	// FormatException for non-numeric text.
	if ( str != string.Empty )
		return Convert.ToInt32( str );
	else
	return 0;
}

public static float StrToFloat( string str ) {
	// Convert.ToSingle parses with the current culture, so the decimal separator depends on the
	// device locale.
	if ( str != string.Empty )
		return Convert.ToSingle(str);
	else
	return 0;
}

public static string FloatToTime( float value ) {
	int val = (int)value;
	string str = string.Empty;
	// Example: 3725.9 truncates to 3725, which is 1 h, 2 m and 5 s, giving "01:02:05"; hours are
	// not capped, so 360000 gives "100:00:00".
	int h = val / 3600;
	int m = ( val % 3600 ) / 60;
	int s = val % 60; 
	if ( h < 10 ) str = "0";
	str += h + ":";
	if ( m < 10 ) str += "0";
	str += m + ":";
	if ( s < 10 ) str += "0";
	str += s.ToString();
	return str;
}

public static int TimeToFloat( string value ) {
	// Returns whole seconds, e.g. "01:02:05" gives 3725; fewer than three colon-separated parts
	// throws IndexOutOfRangeException.
	string[] arrTime = value.Split( new string[]{":"}, StringSplitOptions.None );      
	return Lib.StrToInt( arrTime[0] ) * 3600 + Lib.StrToInt( arrTime[1] ) * 60 + Lib.StrToInt( arrTime[2] );
}

public static Vector3 ConvertPointToScreen( Vector3 point ) { 
	if ( Camera.main == null )
		return Vector3.zero;

	Vector3 pos = Camera.main.WorldToScreenPoint( point );     
	// Offsets are measured from the screen center, so on 1920x1080 a point at pixel (960,540)
	// becomes (0,0); depth is dropped.
	float px = pos.x - Screen.width / 2f; 
	float py = pos.y - Screen.height / 2f; 
	pos = new Vector3( px, py, 0 );
	return pos;
}

public static Vector3 ConvertPointToScreenInt( Vector3 point ) { 
	if ( Camera.main == null )
		return Vector3.zero;

	Vector3 pos = Camera.main.WorldToScreenPoint( point );     
	int px = (int)( pos.x - Screen.width / 2f ); 
	int py = (int)( pos.y - Screen.height / 2f ); 
	pos = new Vector3( px, py, 0 );
	return pos;
}

public static int GetArgInt( XmlNode node, string arg ) {
	// A missing attribute makes the indexer return null, so reading Value throws
	// NullReferenceException.
	return StrToInt( node.Attributes[arg].Value );
}

public static float GetArgFloat( XmlNode node, string arg ) {
	return StrToFloat( node.Attributes[arg].Value );
}

public static string GetArgStr( XmlNode node, string arg ) {
	return node.Attributes[arg].Value;
}

}
