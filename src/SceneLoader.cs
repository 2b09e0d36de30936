/*
 * Switches scenes through an intermediate loader scene. Load records the target name and loads the
 * Loader scene; a SceneLoader there then, in Start, loads the target additively, records it as
 * loadedSceneName, frees unused assets, runs that name's callbacks and destroys itself. GoToLogin
 * takes the same path but logs out and reloads build index 0 instead. Callbacks run once, on the
 * next matching load, and are then dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using CyroNor.TunerLife;
using CyroNor.Social;

public class SceneLoader : MonoBehaviour
{
    public const string SCENE_LOADER = "Loader";
    public const string SCENE_MAIN = "Main";
    public const string SCENE_RACE = "Race";
    private const string SCENE_LOGIN = "Login";
    public static string sceneName = string.Empty;

    /// <summary>
    /// Set by GoToLogin and consumed by the next loader Start.
    /// </summary>
    private static bool mGoToLogin;
    private static Dictionary<string, List<Action>> mCallbacks;

    public static string loadedSceneName { get; private set; }

    IEnumerator Start()
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            sceneName = SCENE_MAIN;
        }

        // Cleared while loading, so the target's name is recorded only after it finishes.
        loadedSceneName = string.Empty;

        if (mGoToLogin)
        {
            mGoToLogin = false;
            SocialNetwork.Logout();

            // After a two-second wait, a temporary black orthographic camera is created, the app
            // instance destroyed and build index 0 loaded alone.
            yield return new WaitForSeconds(2.0f);

            GameObject temp_camera = new GameObject();
            Camera cam = temp_camera.AddComponent<Camera>();
            cam.backgroundColor = Color.black;
            cam.orthographic = true;

            MainApp.DestroyInstance();

            SceneManager.LoadSceneAsync(0, LoadSceneMode.Single);

            yield break;
        }

        var asyncop = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

        while (!asyncop.isDone)
        {
            yield return asyncop;
        }

        loadedSceneName = sceneName;
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        CallCallbacks();
        MainApp.showLoading(false);
        Destroy(gameObject);
    }

    public static void Load(string scene_name = "")
    {
        // Asking for the scene already recorded or active skips loading and only runs its pending
        // callbacks.
        if (loadedSceneName == scene_name ||
            SceneManager.GetActiveScene().name == scene_name)
        {
            loadedSceneName = scene_name;
            CallCallbacks();
            return;
        }

        MainApp.showLoading(true);
        sceneName = scene_name;
        SceneManager.LoadScene(SCENE_LOADER);
    }

    public static void AddCallback(string scene_name, Action callback)
    {
        if (mCallbacks == null) mCallbacks = new Dictionary<string, List<Action>>();
        List<Action> list;
        if (!mCallbacks.TryGetValue(scene_name, out list))
        {
            list = new List<Action>();
            mCallbacks.Add(scene_name, list);
        }
        list.Add(callback);
    }

    private static void CallCallbacks()
    {
        if (mCallbacks != null)
        {
            List<Action> list;
            if (mCallbacks.TryGetValue(loadedSceneName, out list))
            {
                foreach (System.Action callback in list)
                {
                    callback();
                }
            }
            // Removes the scene's list even when absent, so each callback runs at most once.
            mCallbacks.Remove(loadedSceneName);
        }
    }

    public static void GoToLogin()
    {
        mGoToLogin = true;
        MainApp.showLoading(true);
        sceneName = SCENE_MAIN;
        SceneManager.LoadScene(SCENE_LOADER);
    }
}
