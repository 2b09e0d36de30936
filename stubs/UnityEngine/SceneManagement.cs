// Stand-in for the Unity engine's SceneManager, AsyncOperation and Resources (UnityEngine.dll): scenes and assets hold nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction, IAsync
	{
		public bool isDone { get; internal set; }
	}

	// No assets are built in: a load finds what the host put under that path (EngineLoop.AddResource), else
	// nothing, except a blank texture where a texture is asked for.
	public static class Resources
	{
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab))
			{
				return systemTypeInstance.IsInstanceOfType(prefab) ? prefab : prefab.GetComponent(systemTypeInstance);
			}
			return typeof(Texture2D).IsAssignableFrom(systemTypeInstance) ? new Texture2D(2, 2) { name = path } : null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return EngineLoop.AllObjects(type, true).ToArray();
		}

		public static void UnloadUnusedAssets()
		{
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		public string name { get; internal set; }
		internal int buildIndex { get; set; }
	}

	// Scenes are not written: loading one destroys the objects not kept by DontDestroyOnLoad (Single mode),
	// creates nothing, then runs the sceneLoaded callbacks (where the host makes the scene's objects) and
	// (a Single load) OnLevelWasLoaded. A load asked for during a frame happens at the start of the next one.
	public static class SceneManager
	{
		// The build order: MainApp takes level 1 for "Main", SceneLoader reloads index 0 to log out.
		static readonly List<string> buildScenes = new List<string> { "Login", "Main", "Loader", "Race", "MergeAccounts" };
		static readonly List<Action> pending = new List<Action>();
		static Scene active = new Scene { name = buildScenes[0], buildIndex = 0 };

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene()
		{
			return active;
		}

		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			return LoadSceneAsync(buildScenes[sceneBuildIndex], mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!buildScenes.Contains(sceneName))
			{
				buildScenes.Add(sceneName);
			}
			Scene scene = new Scene { name = sceneName, buildIndex = buildScenes.IndexOf(sceneName) };
			AsyncOperation operation = new AsyncOperation();
			pending.Add(() => Load(scene, mode, operation));
			return operation;
		}

		static void Load(Scene scene, LoadSceneMode mode, AsyncOperation operation)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in EngineLoop.objects.ToArray())
				{
					if (go.transform.parent == null && !go.keepOnLoad && !go.isPrefab)
					{
						EngineLoop.DestroyNow(go);
					}
				}
				active = scene;
			}
			operation.isDone = true;
			if (sceneLoaded != null)
			{
				sceneLoaded(scene, mode);
			}
			// As in Unity, an additive load sends no OnLevelWasLoaded.
			if (mode == LoadSceneMode.Additive)
			{
				return;
			}
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
			{
				Messages.Call(b, "OnLevelWasLoaded", scene.buildIndex);
			}
		}

		internal static void LoadPending()
		{
			Action[] loads = pending.ToArray();
			pending.Clear();
			foreach (Action load in loads)
			{
				load();
			}
		}

		internal static void Reset()
		{
			pending.Clear();
			sceneLoaded = null;
			active = new Scene { name = buildScenes[0], buildIndex = 0 };
		}
	}
}
