// Stand-in for the Unity engine's Application, Time, Screen, Input, Debug, Profiler and GUILayout (UnityEngine.dll).
using System;
using System.IO;
using System.Diagnostics;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

	public enum SystemLanguage { English = 10, French = 14, German = 15, Russian = 30, Spanish = 34, Unknown = 42 }

	public static class Application
	{
		// The device this stands for: an Android phone, as the store, sign-in and platform checks expect.
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static string version
		{
			get { return "1.0.0"; }
		}

		public static string bundleIdentifier
		{
			get { return "com.cyronor.tunerlife"; }
		}

		public static string persistentDataPath
		{
			get { return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TunerLife")).FullName; }
		}

		public static SystemLanguage systemLanguage
		{
			// Fixed at English here, while Unity reports the device's language.
			get { return SystemLanguage.English; }
		}

		public static void OpenURL(string url)
		{
			// This stub only logs the address, while Unity opens it on the device.
			Debug.Log("[Application] OpenURL " + url);
		}
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float time { get; private set; }
		public static float deltaTime { get; private set; } = 1f / 60f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		internal static int frameCount { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance(float seconds)
		{
			frameCount++;
			deltaTime = seconds * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = 0f;
			frameCount = 0;
			timeScale = 1f;
			deltaTime = 1f / 60f;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The screen is a fixed 1280 by 720 here, while Unity gives the device screen's current
		/// size.
		/// </summary>
		public static int width
		{
			get { return 1280; }
		}

		public static int height
		{
			get { return 720; }
		}
	}

	public enum KeyCode { N = 110, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Space = 32 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	// No keyboard or touch screen here; the pointer is what the host's taps make it (EngineLoop.Press, Move, Release).
	public static class Input
	{
		internal static Collider pressed;
		internal static Vector3 position;
		internal static int pressFrame = -1, releaseFrame = -1;

		public static Vector3 mousePosition
		{
			get { return position; }
		}

		public static Touch[] touches
		{
			get { return new Touch[0]; }
		}

		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		/// <summary>
		/// These three ignore the button number, so any button is the one pointer, while Unity
		/// tells left, right and middle (0, 1, 2) apart.
		/// </summary>
		public static bool GetMouseButton(int button) { return pressed != null; }
		public static bool GetMouseButtonDown(int button) { return Time.frameCount == pressFrame; }
		public static bool GetMouseButtonUp(int button) { return Time.frameCount == releaseFrame; }
	}

	// The log goes to standard output, one line a message.
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		internal static void LogException(Exception exception)
		{
			Console.WriteLine("Exception: " + exception.ToString().Replace(Environment.NewLine, " | "));
		}
	}

	public static class Profiler
	{
		public static long GetTotalAllocatedMemory()
		{
			return GC.GetTotalMemory(false);
		}
	}

	// Immediate-mode GUI: nothing is drawn.
	public static class GUILayout
	{
		public static void Label(string text) { }
		public static void Space(float pixels) { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
	}
}
