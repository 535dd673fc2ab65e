/*
 * Loads comma-separated word pairs once into a static dictionary, then rewrites a string word by
 * word. The input is split on spaces and punctuation, matching words are replaced, "-ing" endings
 * become "-in'", and each original separator is copied back by walking a position index through
 * the source. A rule result ending in an apostrophe swallows the space after it. With no rules
 * loaded, the input comes back unchanged.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System;

/// <summary>
/// Translates text into pirate speak using the rules from the pirate phrase list.
/// </summary>

public static class PirateTranslator
{
	static bool mLoaded = false;
	static Dictionary<String, String> mRules = new Dictionary<String, String>();
	static char[] mSplit = { ' ', ',', '.', '!', '?', '"' };

	public static string Translate (string s)
	{
		if (!mLoaded)
		{
			// Set before loading, so a missing resource is not looked up again on later calls.
			mLoaded = true;
			var data = ResourceLoader.LoadBytes("Pirate Phrases", true, true, false);

			if (data != null)
			{
				var mem = new MemoryStream(data);
				var stream = new StreamReader(mem);

				while (!stream.EndOfStream)
				{
					var line = stream.ReadLine();
					var split = line.Split(',');
					// Lines without exactly one comma are skipped; Dictionary.Add throws on a
					// repeated key.
					if (split.Length == 2) {
						mRules.Add(split [0], split [1]);
					}
				}
			}
		}

		if (mRules.Count == 0) {
			return s;
		}

		var words = s.Split (mSplit);
		var sb = new StringBuilder ();

		int pos = 0;
		for (int i = 0; i < words.Length; ++i) {
			bool isContraction = false;
			if (!String.IsNullOrEmpty (words [i])) {
				// If the character is capital letter, must either be a proper noun, or the start of the sentence.
				if (words [i] [0] >= 'A' && words [i] [0] <= 'Z' && words[i] != "I") {
					String lower = words [i].ToLower();
					String result;
					if (mRules.TryGetValue (lower, out result)) {
						isContraction = result.EndsWith ("'");
						// Capitalised words are looked up in lower case, and the result's first
						// letter is raised again.
						sb.Append (result.Substring(0, 1).ToUpper());
						sb.Append (result.Substring (1));
					} else if (lower.EndsWith ("ing") && lower != "king") {
						// Drops the final "g" and appends an apostrophe, so "Sailing" becomes
						// "Sailin'".
						sb.Append (words [i].Substring (0, words [i].Length - 1));
						sb.Append ('\'');
					} else {
						isContraction = lower.EndsWith("'");
						sb.Append (words [i]);
					}
				} else {
					String result;
					if (mRules.TryGetValue (words [i], out result)) {
						// In this branch only results shorter than four characters swallow the
						// following space.
						isContraction = result.Length < 4 && result.EndsWith("'");
						sb.Append (result);
					} else if (words [i].EndsWith ("ing") && words [i].ToLower() != "king") {
						sb.Append (words [i].Substring (0, words [i].Length - 1));
						sb.Append ('\'');
					} else {
						isContraction = words[i].EndsWith("'");
						sb.Append (words [i]);
					}
				}
			}
			// Add in the space (or whatever was the separation between words)
			pos += words[i].Length;
			// pos now sits on the separator after the word. For "Hello, friend": pos 5 appends
			// ',', the empty word then appends ' ' at 6, and "friend" ends at 13, the string
			// length, so nothing is added.
			if (pos < s.Length) {
				if (isContraction && s [pos] == ' ') {
					pos++;
				} else {
					sb.Append (s [pos]);
					pos++;
				}
			}
		}

		return sb.ToString ();
	}

}
