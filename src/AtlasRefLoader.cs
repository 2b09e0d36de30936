/*
 * At startup, loads one reference UIAtlas and sets its replacement to the SD or HD atlas, chosen
 * by screen height against minHDScreenHeight.
 */
using UnityEngine;
using System;

public class AtlasRefLoader : MonoBehaviour {

	public string pathRef;
	public string pathSD;
	public string pathHD;
	public int minHDScreenHeight = 1000;
	
    void Awake () {
		
		UIAtlas atlasRef = Resources.Load(pathRef, typeof(UIAtlas)) as UIAtlas;
		if(atlasRef){
        	// Empty variant paths are derived by swapping the last "Ref" for "SD" or "HD", so
        	// "UI/MainRef" gives "UI/MainSD"; this needs "Ref" in pathRef.
        	if(string.IsNullOrEmpty(pathSD)) {
          		pathSD = pathRef.Substring(0, pathRef.LastIndexOf("Ref"))+"SD";
        	}
        	if(string.IsNullOrEmpty(pathHD)) {
          		pathHD = pathRef.Substring(0, pathRef.LastIndexOf("Ref"))+"HD";
        	}
			
			bool HD = Screen.height >= minHDScreenHeight;
			string instancePath = HD ? pathHD : pathSD;
			UIAtlas atlasInstance = Resources.Load(instancePath, typeof(UIAtlas)) as UIAtlas;
			if(atlasInstance)
				atlasRef.replacement = atlasInstance;
		
		}
    }
}
