/*
 * Collects the text of ComAdd and ComRun game events into two growing newline-separated strings
 * and draws them side by side as GUI labels each pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CheckCom : GameEvent {
public string addComs = string.Empty;
public string runComs = string.Empty;

public override void OnGameEvent( ClientEvent eName, params object[] args ) {
	switch( eName ) {
	case ClientEvent.ComAdd:
		// The first argument is cast to string, so any other type throws InvalidCastException;
		// neither string is ever trimmed or cleared.
		addComs += (string)args[0] + "\n";
		break;
	case ClientEvent.ComRun:
		runComs += (string)args[0] + "\n";
		break;	
	} 
}

void Update() { 
}

void OnGUI() {
	GUILayout.BeginHorizontal();	
	GUILayout.Space( 40 );		
	GUILayout.Label( addComs );
	GUILayout.Space( 100 );				
	GUILayout.Label( runComs );
	GUILayout.EndHorizontal();	
}

IEnumerator DelayedDestroy( Texture tex ) {
	Debug.Log( tex.name );
	tex = null;
	yield return new WaitForEndOfFrame();	
	Resources.UnloadUnusedAssets();	 
	GC.Collect(); 
}

}
