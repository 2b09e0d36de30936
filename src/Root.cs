/*
 * Holds the anchor transforms that GUI prefabs are parented under and records the ones added for
 * the current scene. Start either creates the app object and requests the Login scene, or hides
 * pop-ups and requests the Main scene when an app object already exists. AddObject places a prefab
 * under the transform matching its Anchor and records it unless it is marked main. Clear destroys
 * the recorded objects and frees unused assets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Root : MonoBehaviour
{
    public CyroNor.TunerLife.MainApp mainApp;

    public Transform rootCenter;

    public Transform rootTop;
    public Transform rootBottom;
    public Transform rootLeft;
    public Transform rootRight;

    public Transform rootTopLeft;
    public Transform rootTopRight;
    public Transform rootBottomLeft;
    public Transform rootBottomRight;

    public Transform rootBackGUI;
    public Transform rootVinyls;

    public List<GameObject> listGUI;

    void Start()
    {
        // setting null value to turn off all buttons without animation
        ListGUI.curScene = GarageSceneType.None;

        // No app object means this is the first load; otherwise the scene was re-entered with the
        // app object still alive.
        if (FindObjectOfType<CyroNor.TunerLife.MainApp>() == null)
        {
            Instantiate(mainApp);
            listGUI = new List<GameObject>();
            GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.Login);
        }
        else
        {
            GameEventDispatcher.GameEvent(ClientEvent.PopUpHide);
            GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.Main);
        }
    }

    public void Clear()
    {
        // unload GUI
        foreach (GameObject obj in listGUI)
        {
            // Recorded objects whose first child carries a UIPanel are removed over two frames by
            // DelayedPanelDestroy, and others are destroyed at once.
            Transform tr = obj.transform.GetChild(0);
            if (tr != null)
            {
                UIPanel pan = tr.GetComponent<UIPanel>();
                if (pan != null)
                {
                    StartCoroutine(DelayedPanelDestroy(pan));
                }
                else
                {
                    Destroy(obj);
                }
            }
        }
        // The list is emptied right away even though panel objects are still waiting for
        // destruction in their coroutines.
        listGUI.Clear();

        // unload images
        Lib.RemoveObjects(rootBackGUI);
        Lib.RemoveObjects(rootVinyls);

        // garbage collector
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public void AddObject(GameObject obj, bool main = false)
    {
        Anchor ach = obj.GetComponent<Anchor>();
        // Objects without an Anchor, or with an anchor type not listed below, go under rootCenter.
        Transform root = rootCenter;

        if (ach != null)
        {
            switch (ach.anchor)
            {
                case AnchorType.Top:
                    root = rootTop;
                    break;
                case AnchorType.Bottom:
                    root = rootBottom;
                    break;
                case AnchorType.Left:
                    root = rootLeft;
                    break;
                case AnchorType.Right:
                    root = rootRight;
                    break;
                case AnchorType.TopLeft:
                    root = rootTopLeft;
                    break;
                case AnchorType.TopRight:
                    root = rootTopRight;
                    break;
                case AnchorType.BottomLeft:
                    root = rootBottomLeft;
                    break;
                case AnchorType.BottomRight:
                    root = rootBottomRight;
                    break;
            }
        }

        GameObject gui = Lib.AddObject(obj, root);
        Vector3 lp = gui.transform.localPosition;
        // Adds half a unit on an axis whose screen size is even and nothing when it is odd, so
        // width 1080 gives +0.5 and width 1081 gives 0.
        lp.x += 0.5f - (Screen.width % 2) * 0.5f;
        lp.y += 0.5f - (Screen.height % 2) * 0.5f;
        gui.transform.localPosition = lp;

        // Objects added as main are not recorded, so Clear leaves them in place.
        if (!main)
        {
            listGUI.Add(gui);
        }
    }

    IEnumerator DelayedPanelDestroy(UIPanel p)
    {
        // Textures are destroyed first, and the panel's parent, which is the recorded object, is
        // destroyed after the frame ends.
        UITexture[] textures = p.GetComponentsInChildren<UITexture>();
        for (int i = 0; i < textures.Length; i++)
        {
            UITexture tex = textures[i];
            Destroy(tex.gameObject);
            textures[i] = null;
        }
        textures = null;

        yield return new WaitForEndOfFrame();
        Destroy(p.transform.parent.gameObject);
        p = null;

        // Destroy takes effect at the end of the frame, so unloading one frame later lets the
        // assets those objects used count as unused.
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
    }
}
