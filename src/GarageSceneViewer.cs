/*
 * Switches between the garage views in scenes by fading the current one out and the matching one
 * in; SceneNext cycles CarFront, CarAngle and CarSide in that order.
 */
using CyroNor.TunerLife;
using System.Collections.Generic;
using UnityEngine;

public class GarageSceneViewer : GameEvent
{
    private const string GARAGE_VIEW_FRONT = "close";
    private const string GARAGE_VIEW_ANGLE = "angle";
    private const string GARAGE_VIEW_SIDE = "side";
    private const string GARAGE_VIEW_UNDER = "under";
    public GarageScene currentScene;
    public List<GarageScene> scenes;

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.SceneSet:
                break;

            case ClientEvent.SceneNext:
                this.NextScene();
                break;
        }
    }

    /// <summary>
    /// Every scene of the given type is faded in and announced with SceneSetted, and if several
    /// match, the last becomes currentScene. With no match the old scene is faded out but stays
    /// currentScene.
    /// </summary>
    private void SetScene(GarageSceneType type)
    {
        if (this.currentScene != null)
        {
            this.currentScene.GetComponent<TweenAlpha>().PlayReverse();
        }
        foreach (GarageScene scene in scenes)
        {
            if (scene.sceneType == type)
            {
                this.currentScene = scene;
                this.currentScene.GetComponent<TweenAlpha>().PlayForward();
                GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, new object[] { this.currentScene.sceneType });
            }
        }
    }

    /// <summary>
    /// Views outside the three-step cycle do nothing on SceneNext; currentScene must be set, since
    /// its type is read first.
    /// </summary>
    private void NextScene()
    {
        switch (this.currentScene.sceneType)
        {
            case GarageSceneType.CarFront:
                this.SetScene(GarageSceneType.CarAngle);
                break;

            case GarageSceneType.CarAngle:
                this.SetScene(GarageSceneType.CarSide);
                break;

            case GarageSceneType.CarSide:
                this.SetScene(GarageSceneType.CarFront);
                break;
        }
    }

    private struct CarViewType
    {
        public Texture2D car;
        public Texture2D back;
    }
}
