/*
 * On Awake, points the reference atlas at HD or SD by screen height, but only when all three
 * atlases are assigned.
 */
using UnityEngine;

public class AtlasRefSwitcher : MonoBehaviour {

	public UIAtlas atlasRef;
	public UIAtlas SD;
	public UIAtlas HD;
	public int minHDScreenHeight = 1000;
	
	void Awake() {
		if(atlasRef && SD && HD)
		{
			atlasRef.replacement = Screen.height >= minHDScreenHeight ? HD : SD;
		}
	}
}
