using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TunerLife.Tests
{
	public class EngineTests
	{
		public EngineTests()
		{
			EngineLoop.Reset();
		}

		static GameObject Child(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return go;
		}

		[Fact]
		public void ScrollArrowsFollowThePanelAndDelayedResetMovesTheLimits()
		{
			// A vertical list of 10 cells 100 high in a panel 300 high: 3 cells visible.
			GameObject view = new GameObject("ScrollView");
			UIPanel panel = view.AddComponent<UIPanel>();
			panel.baseClipRegion = new Vector4(0f, 0f, 400f, 300f);
			UIGrid grid = Child("Grid", view.transform).AddComponent<UIGrid>();
			grid.arrangement = UIGrid.Arrangement.Vertical;
			grid.cellHeight = 100f;
			for (int i = 0; i < 10; i++)
			{
				Child("Item" + i, grid.transform);
			}
			UIShowArrows arrows = new GameObject("Arrows").AddComponent<UIShowArrows>();
			arrows.container = panel;
			arrows.grid = grid;
			arrows.arrow1 = new GameObject("ArrowUp");
			arrows.arrow2 = new GameObject("ArrowDown");

			EngineLoop.RunFrame();
			// Start measured the limits from the panel's start; Update shows only the "more below" arrow.
			Assert.Equal(3f, arrows.numVisible);
			Assert.Equal(50f, arrows.limit1);
			Assert.Equal(650f, arrows.limit2);
			Assert.False(arrows.arrow1.activeSelf);
			Assert.True(arrows.arrow2.activeSelf);

			// Scrolled past the end: Update swaps the arrows.
			view.transform.localPosition = new Vector3(0f, 700f, 0f);
			EngineLoop.RunFrame();
			Assert.True(arrows.arrow1.activeSelf);
			Assert.False(arrows.arrow2.activeSelf);

			// DelayedReset re-measures from here after 0.2 s of game time.
			arrows.DelayedReset();
			EngineLoop.RunFrame(0.1f);
			Assert.Equal(50f, arrows.limit1);
			EngineLoop.RunFrame(0.1f);
			Assert.Equal(750f, arrows.limit1);
			// Invoke timers run after Update, so the arrows follow in the next frame.
			EngineLoop.RunFrame();
			Assert.False(arrows.arrow1.activeSelf);
			Assert.True(arrows.arrow2.activeSelf);
		}

		[Fact]
		public void SceneLoaderGoesThroughTheLoaderSceneAndRunsTheTargetsCallbacks()
		{
			// Scenes are not written: the host makes the Loader scene's SceneLoader when that scene loads.
			Action<Scene, LoadSceneMode> host = (scene, mode) =>
			{
				if (scene.name == SceneLoader.SCENE_LOADER)
				{
					new GameObject("SceneLoader").AddComponent<SceneLoader>();
				}
			};
			SceneManager.sceneLoaded += host;
			try
			{
				bool called = false;
				SceneLoader.AddCallback(SceneLoader.SCENE_RACE, () => called = true);
				SceneLoader.Load(SceneLoader.SCENE_RACE);

				EngineLoop.RunFrame();
				// The Loader scene is active; its SceneLoader's Start coroutine waits for the additive load.
				Assert.Equal(SceneLoader.SCENE_LOADER, SceneManager.GetActiveScene().name);
				GameObject loader = GameObject.Find("SceneLoader");
				Assert.NotNull(loader);
				Assert.False(called);

				EngineLoop.RunFrame();
				Assert.True(called);
				Assert.Equal(SceneLoader.SCENE_RACE, SceneLoader.loadedSceneName);
				Assert.Equal(SceneLoader.SCENE_LOADER, SceneManager.GetActiveScene().name);
				Assert.True(loader == null);
			}
			finally
			{
				SceneManager.sceneLoaded -= host;
			}
		}

		[Fact]
		public void OdnoklassnikiFaderKeepsOneHiddenInstanceAcrossScenes()
		{
			GameObject first = new GameObject("OKFader");
			first.AddComponent<OdnoklassnikiFader>();
			// Awake hid it and kept it for later scenes.
			Assert.False(first.activeSelf);
			GameObject second = new GameObject("OKFader");
			second.AddComponent<OdnoklassnikiFader>();

			SceneManager.LoadScene(SceneLoader.SCENE_MAIN);
			EngineLoop.RunFrame();
			Assert.True(second == null);
			Assert.True(first != null);
			Assert.Same(first, OdnoklassnikiFader.Instance.gameObject);
			Assert.False(first.activeSelf);
		}

		[Fact]
		public void AtlasSwitcherTakesATopLevelFolderAsWellAsANestedOne()
		{
			// The screen is 720 high, under the HD minimum of 1000: each reference atlas is pointed at its SD one.
			UIAtlas[] atlases = Array.ConvertAll(new[] { "UI/Main/MainRef", "UI/Main/MainSD", "Atlases/AtlasesRef", "Atlases/AtlasesSD" }, path =>
			{
				GameObject prefab = EngineLoop.CreatePrefab(path);
				EngineLoop.AddResource(path, prefab);
				return prefab.AddComponent<UIAtlas>();
			});
			GameObject switcher = new GameObject("AtlasRefListLoader");
			switcher.SetActive(false);
			switcher.AddComponent<AtlasRefListLoader>().paths = new[] { "UI/Main", "Atlases" };
			switcher.SetActive(true);

			Assert.Same(atlases[1], atlases[0].replacement);
			Assert.Same(atlases[3], atlases[2].replacement);
		}

		[Fact]
		public void ImageLoaderLoadsAnImageAgainOnceItsLoadHasFailed()
		{
			new GameObject("ImageLoader").AddComponent<ImageLoader>();
			string file = Path.Combine(Path.GetTempPath(), "TunerLifeTests-" + Guid.NewGuid() + ".png");
			string url = "file://" + file;
			DataImage loaded = null;
			ImageLoader.Load(url, data => loaded = data);
			for (int i = 0; i < 5; i++)
			{
				EngineLoop.RunFrame();
			}
			Assert.Null(loaded);

			File.WriteAllBytes(file, new Texture2D(4, 2).EncodeToPNG());
			try
			{
				ImageLoader.Load(url, data => loaded = data);
				for (int i = 0; i < 100 && loaded == null; i++)
				{
					System.Threading.Thread.Sleep(10);
					EngineLoop.RunFrame();
				}
				Assert.NotNull(loaded);
				Assert.Equal(4, loaded.texture.width);
			}
			finally
			{
				EngineLoop.RunFrame();
				File.Delete(file);
				// The copy that the loader keeps in its cache, named after the URL's hash.
				object hash = typeof(ImageLoader).GetMethod("GetInt64HashCode", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { url });
				File.Delete(Path.Combine(Application.persistentDataPath, hash.ToString()));
			}
		}
	}
}
