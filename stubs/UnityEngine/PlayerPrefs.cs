// Stand-in for UnityEngine's PlayerPrefs (engine absent): typed keys kept in documentsPath/PlayerPrefs.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Saved preferences. The file holds one key a line: "i", "f" or "s", a tab, the key, a tab, the value (tabs,
	/// newlines and backslashes escaped). It is read at first use (again after Engine.Reset) and written on every change.
	/// </summary>

	static public class PlayerPrefs
	{
		static internal Dictionary<string, object> mValues;

		static string path { get { return Path.Combine(Engine.documentsPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> values
		{
			get
			{
				if (mValues != null) return mValues;
				mValues = new Dictionary<string, object>();
				if (!File.Exists(path)) return mValues;

				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					string[] parts = line.Split('\t');
					if (parts.Length != 3) continue;
					string key = Unescape(parts[1]);
					string val = Unescape(parts[2]);
					if (parts[0] == "i") mValues[key] = int.Parse(val, CultureInfo.InvariantCulture);
					else if (parts[0] == "f") mValues[key] = float.Parse(val, CultureInfo.InvariantCulture);
					else mValues[key] = val;
				}
				return mValues;
			}
		}

		static string Escape (string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape (string s)
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < s.Length; ++i)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					if (c == 't') c = '\t';
					else if (c == 'n') c = '\n';
					else if (c == 'r') c = '\r';
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		static T Get<T> (string key, T defaultValue)
		{
			object val;
			return (values.TryGetValue(key, out val) && val is T) ? (T)val : defaultValue;
		}

		/// <summary>
		/// Every change rewrites the whole file in this stub, unlike Unity, which keeps changes in
		/// memory until Save is called or the application quits.
		/// </summary>
		static void Set (string key, object val) { values[key] = val; Save(); }

		static public int GetInt (string key) { return Get(key, 0); }
		static public int GetInt (string key, int defaultValue) { return Get(key, defaultValue); }
		static public float GetFloat (string key, float defaultValue) { return Get(key, defaultValue); }
		static public string GetString (string key) { return Get(key, ""); }
		static public string GetString (string key, string defaultValue) { return Get(key, defaultValue); }
		static public void SetInt (string key, int value) { Set(key, value); }
		static public void SetFloat (string key, float value) { Set(key, value); }
		static public void SetString (string key, string value) { Set(key, value ?? ""); }
		static public bool HasKey (string key) { return values.ContainsKey(key); }
		static public void DeleteKey (string key) { if (values.Remove(key)) Save(); }

		/// <summary>Writes the file.</summary>
		static public void Save ()
		{
			StringBuilder sb = new StringBuilder();

			foreach (KeyValuePair<string, object> p in values)
			{
				string type = (p.Value is int) ? "i" : (p.Value is float) ? "f" : "s";
				string val = (p.Value is float) ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(val)).Append('\n');
			}
			// Writes a plain UTF-8 text file under Engine.documentsPath in this stub, whereas
			// Unity keeps preferences in a platform store such as the registry or a plist.
			File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
		}
	}
}
