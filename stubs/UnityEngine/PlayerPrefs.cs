// Stand-in for the Unity engine's PlayerPrefs (UnityEngine.dll): kept in a JSON file named by TUNERLIFE_PREFS (default playerprefs.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("TUNERLIFE_PREFS");
				return string.IsNullOrEmpty(path) ? "playerprefs.json" : path;
			}
		}

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
						{
							prefs[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32() : (object)pair.Value.GetString();
						}
					}
				}
				return prefs;
			}
		}

		// Forgets what was read, so the next call reads the file again (EngineLoop.Reset).
		internal static void Reload()
		{
			prefs = null;
		}

		public static bool HasKey(string key)
		{
			return Prefs.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Prefs.Remove(key);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Prefs.TryGetValue(key, out object value) && value is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Prefs[key] = value;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Prefs.TryGetValue(key, out object value) && value is string s ? s : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Prefs[key] = value;
		}

		public static void Save()
		{
			// The file is written only here; Unity also writes it when the application quits.
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
		}
	}
}
