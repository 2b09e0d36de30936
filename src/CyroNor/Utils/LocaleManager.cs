/*
 * Parses INI-style text into named sections of key/value pairs and serves localized strings from
 * it. IniReader compares section and key names without regard to case. LocaleManager keeps a
 * single reader. SetLocaleData replaces that reader and raises LocaleLoaded. Lookups return the
 * key itself when no data is loaded or the key is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyroNor.Utils {
	public class IniReader {

		/// <summary>
		/// Maps each section name to its key/value map. The empty-name section holds the keys that
		/// appear before the first header.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> ini
			= new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);

		public IniReader(string txt) {
			var section = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			ini[string.Empty] = section;

			// Text is split on "\n" only; Trim then removes any trailing "\r". A line of spaces
			// alone passes the empty check and, once trimmed, is stored as an empty key with an
			// empty value.
			foreach (var line in txt.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).Where(t => !String.IsNullOrEmpty(t)).Select(t => t.Trim())) {
				if (line.StartsWith(";") || line.StartsWith("#")) // 忽略注释行及空行
					continue;

				if (line.StartsWith("[") && line.EndsWith("]")) {
					// 字段声明
					section = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
					// Takes the text between "[" and the last "]", so "[Menu]" gives "Menu". A
					// repeated header replaces the earlier section's map.
					ini[line.Substring(1, line.LastIndexOf("]") - 1)] = section;
					continue;
				}

				int p = line.IndexOf("=");
				// 以首个分隔符为准
				if (p == -1) {
					// A line with no "=" becomes a key whose value is empty.
					section[line] = string.Empty;
					continue;
				}

				// Splits at the first "=", so "a=b=c" gives key "a" and value "b=c". A literal
				// backslash-n becomes a newline, and a repeated key keeps its last value.
				section[line.Substring(0, p).Trim()] = line.Substring(p + 1).Trim().Replace("\\n", "\n"); ;
			}
		}

		public string GetValue(string key) {
			return GetValue(key, string.Empty, string.Empty);
		}

		public string GetValue(string key, string section) {
			return GetValue(key, section, string.Empty);
		}

		public string GetValue(string key, string section, string @default) {
			if (key == null) {
				return @default;
			}

			if (!ini.ContainsKey(section)) {
				return @default;
			}

			if (!ini[section].ContainsKey(key)) {
				return @default;
			}

			return ini[section][key];
		}

		public string[] GetKeys(string section) {
			if (!ini.ContainsKey(section)) {
				return new string[0];
			}

			return ini[section].Keys.ToArray();
		}

		public string[] GetSections() {
			// Leaves out the unnamed section that holds keys from before any header.
			return ini.Keys.Where(t => t != string.Empty).ToArray();
		}

	}

	public class LocaleManager
	{
		protected static IniReader mLocaleStrings = null;

        #region Cnstructor
        private LocaleManager() { }
		#endregion
		
		public static void	SetLocaleData(string text)
		{
			mLocaleStrings = new IniReader(text);
			
			GameEventDispatcher.GameEvent(ClientEvent.LocaleLoaded);
		}
		
		public static string GetString(string key)
		{
			// Passing the key as the default makes a missing entry display its own key.
			if (mLocaleStrings != null)
				return mLocaleStrings.GetValue(key, string.Empty, key);
			
			return key;
		}

		public static int GetInt(string key)
		{
			try {
				// A missing key returns the key text, which fails to convert, so the result is 0,
				// just as for a non-numeric value.
				return Convert.ToInt32(GetString(key));
			}
			catch {
				return 0;
			}
		}

		public static float GetFloat(string key)
		{
			// Unlike GetInt, this has no fallback: a non-numeric value throws. The locale files write
			// a point, whatever the device's culture.
			return Convert.ToSingle(GetString(key), System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
