/*
 * At startup, points each listed reference UIAtlas at its SD or HD variant, choosing by screen
 * height and deriving all three resource paths from each folder path. An entry is skipped if its
 * reference atlas fails to load; the reference is left unchanged if the chosen variant fails.
 */
using UnityEngine;
using System;

public class AtlasRefListLoader : MonoBehaviour {

	public string[] paths;
	public int minHDScreenHeight = 1000;
	
    void Awake () {
		
		// With the default 1000, a 1080-pixel-high screen picks HD and a 720-pixel one SD.
		bool HD = Screen.height >= minHDScreenHeight;
		Debug.Log("Atlas switcher: " + (HD ? "HD" : "SD"));

		for(int i=0; i<paths.Length; i++){
			string path = paths[i];
			// A trailing slash is trimmed so that the last segment below is the folder name and
			// not empty.
			if(path.EndsWith("/")){
				path = path.Substring(0, path.Length - 1);
			}
		
			// The last segment gets a leading "/", so "UI/Main" gives "UI/Main/MainRef",
			// "UI/Main/MainSD" and "UI/Main/MainHD", and "Main" gives "Main/MainRef".
			string filename = "/" + path.Substring( path.LastIndexOf("/") + 1 );
			
			string pathRef = path + filename + "Ref";
			string pathSD = path + filename + "SD";
			string pathHD = path + filename + "HD";
			
			
			UIAtlas atlasRef = Resources.Load(pathRef, typeof(UIAtlas)) as UIAtlas;
			
			if(atlasRef){
				UIAtlas atlasInstance = Resources.Load(HD ? pathHD : pathSD, typeof(UIAtlas)) as UIAtlas;
				if(atlasInstance)
				{
					atlasRef.replacement = atlasInstance;
				}
				
			}
		}
    }
}
