// Stand-in for NGUI's Localization, ByteReader and BetterList (library absent): the key table from CSV, CSV reading, a plain growable list.

using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Text by key in the chosen language. Loaded from a CSV whose first row is "KEY,Language1,Language2..." and each
/// other row a key and its texts. A key without an entry answers itself.
/// </summary>

static public class Localization
{
	public delegate byte[] LoadFunction (string path);

	/// <summary>
	/// Reads a file for the localization (the game sets it).
	/// </summary>

	static public LoadFunction loadFunction;

	static List<string> mLanguages = new List<string>();
	static Dictionary<string, Dictionary<string, string>> mTexts = new Dictionary<string, Dictionary<string, string>>();
	static Dictionary<string, string> mReplacement = new Dictionary<string, string>();
	static string mLanguage;

	/// <summary>
	/// Chosen language, kept in PlayerPrefs ("Language"); by default the first language loaded. Changing it sends OnLocalize to every object.
	/// </summary>

	static public string language
	{
		get
		{
			if (string.IsNullOrEmpty(mLanguage))
				mLanguage = PlayerPrefs.GetString("Language", (mLanguages.Count > 0) ? mLanguages[0] : "English");
			return mLanguage;
		}
		set
		{
			if (mLanguage == value) return;
			mLanguage = value;
			PlayerPrefs.SetString("Language", value);
			NGUITools.Broadcast("OnLocalize");
		}
	}

	/// <summary>
	/// Load a CSV table; merge keeps what is loaded and overrides it, else the table is replaced. Empty cells add nothing.
	/// </summary>

	static public bool LoadCSV (byte[] bytes, bool merge = false)
	{
		if (bytes == null) return false;
		ByteReader reader = new ByteReader(bytes);
		BetterList<string> header = reader.ReadCSV();
		if (header == null || header.size < 2) return false;

		if (!merge)
		{
			mLanguages.Clear();
			mTexts.Clear();
		}

		for (;;)
		{
			BetterList<string> row = reader.ReadCSV();
			if (row == null) break;
			if (row.size < 2 || string.IsNullOrEmpty(row[0])) continue;

			for (int i = 1; i < header.size && i < row.size; ++i)
				if (!string.IsNullOrEmpty(row[i])) Set(header[i], row[0], row[i].Replace("\\n", "\n"));
		}
		return true;
	}

	/// <summary>
	/// Set one key's text in one language.
	/// </summary>

	static public void Set (string language, string key, string value)
	{
		Dictionary<string, string> texts;

		if (!mTexts.TryGetValue(language, out texts))
		{
			texts = new Dictionary<string, string>();
			mTexts[language] = texts;
			mLanguages.Add(language);
		}
		texts[key] = value;
	}

	/// <summary>
	/// Make the key answer this text in every language until ClearReplacements.
	/// </summary>

	static public void ReplaceKey (string key, string val) { mReplacement[key] = val; }

	/// <summary>
	/// Forget every ReplaceKey.
	/// </summary>

	static public void ClearReplacements () { mReplacement.Clear(); }

	/// <summary>
	/// The key's text: its replacement, else its text in the chosen language, else in the first language loaded, else the key.
	/// </summary>

	static public string Get (string key)
	{
		if (string.IsNullOrEmpty(key)) return key;
		string val;
		if (mReplacement.TryGetValue(key, out val)) return val;
		Dictionary<string, string> texts;
		if (mTexts.TryGetValue(language, out texts) && texts.TryGetValue(key, out val)) return val;
		if (mLanguages.Count > 0 && mTexts[mLanguages[0]].TryGetValue(key, out val)) return val;
		return key;
	}

	/// <summary>
	/// string.Format over the key's text.
	/// </summary>

	static public string Format (string key, params object[] parameters) { return string.Format(Get(key), parameters); }
}

/// <summary>
/// Reads lines and CSV rows from bytes (UTF-8).
/// </summary>

public class ByteReader
{
	string mText;
	int mOffset = 0;

	public ByteReader (byte[] bytes)
	{
		mText = (bytes != null) ? Encoding.UTF8.GetString(bytes) : "";
		if (mText.Length > 0 && mText[0] == '\uFEFF') mOffset = 1;
	}

	/// <summary>
	/// Whether there is more to read.
	/// </summary>

	public bool canRead { get { return mOffset < mText.Length; } }

	/// <summary>
	/// The next line without its line break, null at the end.
	/// </summary>

	public string ReadLine ()
	{
		if (!canRead) return null;
		int end = mText.IndexOf('\n', mOffset);
		if (end < 0) end = mText.Length;
		string line = mText.Substring(mOffset, end - mOffset).TrimEnd('\r');
		mOffset = end + 1;
		return line;
	}

	/// <summary>
	/// The next CSV row's fields (quoted fields may hold commas, "" and line breaks), null at the end.
	/// </summary>

	public BetterList<string> ReadCSV ()
	{
		string line = ReadLine();
		if (line == null) return null;
		BetterList<string> list = new BetterList<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;

		for (int i = 0; ; ++i)
		{
			if (i >= line.Length)
			{
				if (!quoted) break;
				// A quoted field goes on over the line break
				string next = ReadLine();
				if (next == null) break;
				field.Append('\n');
				line = next;
				i = -1;
				continue;
			}

			char ch = line[i];

			if (quoted)
			{
				if (ch != '"') field.Append(ch);
				else if (i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); ++i; }
				else quoted = false;
			}
			else if (ch == '"') quoted = true;
			else if (ch == ',') { list.Add(field.ToString()); field.Length = 0; }
			else field.Append(ch);
		}
		list.Add(field.ToString());
		return list;
	}
}

/// <summary>
/// A growable list with its buffer and size in the open.
/// </summary>

public class BetterList<T>
{
	/// <summary>
	/// The items (the first 'size' of them are used) and their count.
	/// </summary>

	public T[] buffer;
	public int size = 0;

	public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

	/// <summary>
	/// Add an item at the end.
	/// </summary>

	public void Add (T item)
	{
		if (buffer == null || size == buffer.Length) System.Array.Resize(ref buffer, (buffer == null) ? 32 : buffer.Length * 2);
		buffer[size++] = item;
	}

	/// <summary>
	/// Whether the list holds the item.
	/// </summary>

	public bool Contains (T item)
	{
		if (buffer == null) return false;
		return System.Array.IndexOf(buffer, item, 0, size) >= 0;
	}

	/// <summary>
	/// Remove and return the last item (default if empty).
	/// </summary>

	public T Pop ()
	{
		if (size == 0) return default(T);
		T item = buffer[--size];
		buffer[size] = default(T);
		return item;
	}

	/// <summary>
	/// Empty the list, keeping the buffer.
	/// </summary>

	public void Clear () { size = 0; if (buffer != null) System.Array.Clear(buffer, 0, buffer.Length); }

	/// <summary>
	/// Empty the list and drop the buffer.
	/// </summary>

	public void Release () { size = 0; buffer = null; }
}
