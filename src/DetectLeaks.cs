/*
 * Debug view that counts loaded assets by type and lists wide textures by name. Each inspector
 * flag is acted on once in Update and then reset. When UIRadio.show is false, only total allocated
 * memory is drawn near the bottom.
 */
using UnityEngine;
using System.Collections;

public class DetectLeaks : MonoBehaviour { 
public bool clear;
public bool restore; 
public bool show; 

// Update is called once per frame
void Update () { 
	if ( clear ) {
		// FindObjectsOfTypeAll also returns assets that are not in the scene, so every loaded
		// texture with this name gets its own unload coroutine.
		Texture[] objs = Resources.FindObjectsOfTypeAll( typeof(Texture) ) as Texture[];
		for( int i = 0; i < objs.Length; i ++ ) {
			if ( objs[i].name == "slotmachine" ) {  
				StartCoroutine( DelayedDestroy( objs[i] ) );
			}
		}
		clear = false;
	} 
	if ( restore ) {
		Texture[] objs = Resources.FindObjectsOfTypeAll( typeof(Texture) ) as Texture[];
		for( int i = 0; i < objs.Length; i ++ ) {
			if ( objs[i].name == "slotmachine" ) {  
			}
		}
		restore = false;
	}
}

void OnGUI() { 
	if ( !UIRadio.show ) {
		GUILayout.Space( Screen.height - 30 );			
		// Integer division by 1048576 (1024×1024) gives whole megabytes, e.g. 157286400 bytes
		// shows 150.
		GUILayout.Label( "Memory: " + UnityEngine.Profiler.GetTotalAllocatedMemory()/ 1048576); 
		return;
	} 

	Texture[] texObjs = Resources.FindObjectsOfTypeAll( typeof(Texture) ) as Texture[];
	GUILayout.Label( "All " + Resources.FindObjectsOfTypeAll( typeof(Object) ).Length );      
	GUILayout.Label( "Textures " + Resources.FindObjectsOfTypeAll( typeof(Texture) ).Length );      
	GUILayout.Label( "AudioClips " + Resources.FindObjectsOfTypeAll( typeof(AudioClip) ).Length );      
	GUILayout.Label( "Meshes " + Resources.FindObjectsOfTypeAll( typeof(Mesh) ).Length );      
	GUILayout.Label( "Materials " + Resources.FindObjectsOfTypeAll( typeof(Material) ).Length );      
	GUILayout.Label( "GameObjects " + Resources.FindObjectsOfTypeAll( typeof(GameObject) ).Length );      
	GUILayout.Label( "Components " + Resources.FindObjectsOfTypeAll( typeof(Component) ).Length ); 
	GUILayout.Label( " " ); 

	if ( texObjs == null )
		return;

	string str = string.Empty;
	foreach( Texture tex in texObjs ) {
		// Only textures at least 1000 pixels wide are listed, and height is not checked.
		if ( tex.width < 1000 )
			continue;
		str += tex.name + ", ";
	} 
	GUILayout.Label( str );
}  
 
IEnumerator DelayedDestroy( Texture tex ) {
	Debug.Log( tex.name );
	tex = null;
	// The wait lets the frame finish after the local reference is dropped, because
	// UnloadUnusedAssets frees only assets that nothing else still references.
	yield return new WaitForEndOfFrame();	
	Resources.UnloadUnusedAssets();	 
	System.GC.Collect(); 
}  
}
