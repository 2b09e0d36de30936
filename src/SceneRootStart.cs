/*
 * Scales each direct child of rootGUI by 2 on screens at least 1800 pixels wide, by 1 otherwise,
 * and destroys its own object when the screen fader event arrives.
 */
using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Social;

public class SceneRootStart : GameEvent
{
    public Transform rootGUI;
    public UIAtlas atlasLogin;
    
	void Start ()
    {
        int scaleMultiplier = Screen.width < 1800 ? 1 : 2;
        Vector3 scale = new Vector3(scaleMultiplier, scaleMultiplier, 1);
        foreach (Transform t in rootGUI) t.localScale = scale;
	}

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.ScreenFaderIn:
                Destroy(gameObject);
                break;
        }
    }
}
