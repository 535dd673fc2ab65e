using UnityEngine;
using System.IO;

/// <summary>
/// Collection of static helper functions used by the game.
/// </summary>

public static class GameTools
{
	/// <summary>
	/// Plays a sound clip at the specified volume.
	/// </summary>

	static public AudioSource PlaySound (AudioClip clip, float volume, float pitch, Vector3 pos, bool loop = false, int priority = 128)
	{
		if (clip == null) return null;

		float vol = NGUITools.soundVolume;
		volume *= vol;

		if (!loop && volume < 0.01f) return null;

		// One-shot sounds farther than 40 m from the listener are never created. This matches
		// maxDistance below, where linear rolloff reaches silence anyway.
		if (!loop && Vector3.SqrMagnitude(pos - GameAudio.position) > 40f * 40f) return null;

		GameObject go = Drararix.DynamicRoot.Create(clip, pos, Quaternion.identity, false);
		AudioSource source = NGUITools.AddMissingComponent<AudioSource>(go);

		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.maxDistance = 40f;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.loop = loop;
		source.priority = priority;
		source.enabled = true;
		source.Play();

		// The lifetime is divided by pitch because a higher pitch plays the clip faster. A pitch
		// of 0 would make this infinite.
		if (!loop) Drararix.DynamicRoot.Destroy(go, clip.length / pitch);
		return source;
	}

	/// <summary>
	/// Convert 4-bit value into an index.
	/// </summary>

	static int IntToIndex (int val)
	{
		// Zigzag-style encoding puts the sign in bit 0: 3 becomes 6 and -3 becomes 7. The result
		// has to fit in 16 bits for the packing in PairToIndex, so inputs are limited to about
		// ±32767.
		if (val < 0)
		{
			val = -val;
			val <<= 1;
			val |= 1;
		}
		else
		{
			val <<= 1;
		}
		return val;
	}

	/// <summary>
	/// Convert the specified vector into an index.
	/// </summary>

	static public int PairToIndex (int x, int y)
	{
		// x goes in the high 16 bits and y in the low 16 bits. Example: (1, -1) becomes (2 << 16)
		// | 3 = 131075. A y above 16 bits would spill into the x bits.
		return (IntToIndex(x) << 16) | IntToIndex(y);
	}

	/// <summary>
	/// Convert the specified vector into an index.
	/// </summary>

	static public int PairToIndex (float x, float y)
	{
		return (FloatToIndex(x) << 16) | FloatToIndex(y);
	}

	/// <summary>
	/// Convert the specified value into an index.
	/// </summary>

	static public int FloatToIndex (float val) { return IntToIndex(Mathf.RoundToInt(val)); }

	/// <summary>
	/// Convert the specified talent point count into a level.
	/// </summary>

	static public int TalentPointsToLevel (int tp) { return tp / 3; }

	/// <summary>
	/// Convert the specified level into a talent point count.
	/// </summary>

	static public int LevelToTalentPoints (int lvl) { return (lvl > 0) ? lvl * 3 : 0; }

	/// <summary>
	/// Returns a symbol corresponding to the specified resource type.
	/// </summary>

	static public string GetResourceSymbol (string resName)
	{
		if (resName == "gold") return "(G)";
		if (resName == "wood") return "(W)";
		if (resName == "stone") return "(S)";
		if (resName == "powder") return "(P)";
		if (resName == "xp") return "(XP)";
		if (resName == "hp") return "(+)";
		return resName;
	}

	/// <summary>
	/// Format the specified amount of gold.
	/// </summary>

	static public string FormatGold (int val, bool colorTint = false, bool uncolorSymbol = true)
	{
		var sb = new System.Text.StringBuilder();

		if (uncolorSymbol)
		{
			if (colorTint) sb.Append("[c](G)[ffcc00] ");
			else sb.Append("[c](G)[/c] ");
		}
		else if (colorTint) sb.Append("(G)[ffcc00] ");
		else sb.Append("(G) ");
			
		string text = val.ToString("N0");
		// string.Insert returns a new string and its result is discarded here, so text stays
		// exactly as "N0" formatted it.
		if (text.Length > 4) text.Insert(text.Length - 4, ",");
		sb.Append(text);

		if (colorTint)
		{
			if (uncolorSymbol) sb.Append("[-][/c]");
			else sb.Append("[-]");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Format the resources list.
	/// </summary>

	static public string FormatResources (TNet.DataNode resources, string separator = "  ")
	{
		var sb = new System.Text.StringBuilder();
		
		for (int i = 0, imax = resources.children.size; i < imax; ++i)
		{
			var child = resources.children[i];
			var val = child.Get<int>();
			if (val == 0) continue;

			if (sb.Length != 0) sb.Append(separator);
			sb.Append(GetResourceSymbol(child.name));
			sb.Append(" ");
			sb.Append(val.ToString("N0"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Format the resources list.
	/// </summary>

	static public string FormatResources (NamedInt[] resources)
	{
		var sb = new System.Text.StringBuilder();

		for (int i = 0, imax = resources.Length; i < imax; ++i)
		{
			var item = resources[i];
			if (item.value == 0) continue;
			if (sb.Length != 0) sb.Append("  ");
			sb.Append(GetResourceSymbol(item.name));
			sb.Append(" ");
			sb.Append(item.value.ToString("N0"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Format the resources list.
	/// </summary>

	static public string FormatResources (Resource[] resources)
	{
		var sb = new System.Text.StringBuilder();

		for (int i = 0, imax = resources.Length; i < imax; ++i)
		{
			var item = resources[i];
			if (item.value == 0) continue;
			if (sb.Length != 0) sb.Append("  ");
			sb.Append(GetResourceSymbol(item.name));
			sb.Append(" ");
			sb.Append(item.value.revealed.ToString("N0"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Generate a random set of resource rewards.
	/// </summary>

	static public NamedInt[] GenerateRandomReward (float multiplier = 1f, RandomGenerator rg = null)
	{
		var resources = GameConfig.data.GetChild("Loot Resources");
		if (resources == null || resources.children.size == 0) { Debug.LogWarning("No resources present in the config file!"); return null; }
		if (rg == null) rg = GameConfig.random;

		// Gold multiplier roll: 5% chance of 3x, then a further 10% chance of 2x.
		var chance = rg.value;

		if (chance < 0.05f)
		{
			multiplier *= 3f;
		}
		else if (chance < 0.15f)
		{
			multiplier *= 2f;
		}

		var list = new TNet.List<int>();
		for (int i = 0; i < resources.children.size; ++i) list.Add(i);

		int dropCount = 1;
		// Second independent roll for the drop count: 15% chance of 3 drops, 25% chance of 2,
		// otherwise 1.
		chance = rg.value;

		if (chance < 0.15f)
		{
			dropCount = 3;
		}
		else if (chance < 0.40f)
		{
			dropCount = 2;
		}

		// Picks are made without replacement from the list of indices. If the config has fewer
		// loot entries than dropCount, rg.Range(0) runs on an empty list.
		var ret = new NamedInt[dropCount];

		for (int i = 0; i < dropCount; ++i)
		{
			var idx = rg.Range(list.size);
			var ri = list[idx];
			var node = resources.children[ri];
			// The amount is 0.5 plus a random value from 0 up to half of (configured amount times
			// multiplier), then rounded. Example: a base of 100 with 2x gives 0.5 to 100.5, which
			// rounds to 1 to 100 (Unity rounds half to even).
			var la = Mathf.RoundToInt(0.5f + rg.value * 0.5f * multiplier * node.Get<int>());
			ret[i] = new NamedInt(node.name, la);
			list.RemoveAt(idx);
		}
		return ret;
	}

	/// <summary>
	/// Get a flat distance between 2 objects.
	/// </summary>

	static public float GetFlatDistance (Vector3 a, Vector3 b)
	{
		a.y = 0f;
		b.y = 0f;
		return Vector3.Distance(a, b);
	}

	/// <summary>
	/// Get a flat sqr distance between 2 objects.
	/// </summary>

	static public float GetFlatSqrDistance (Vector3 a, Vector3 b)
	{
		a.y = 0f;
		b.y = 0f;
		return Vector3.SqrMagnitude(a - b);
	}

	static Terrain mTer;
	static float mTerOffset;

	/// <summary>
	/// Get the height of the terrain at the specified world coordinates.
	/// </summary>

	static public float SampleHeight (Vector3 pos)
	{
		if (mTer == null)
		{
			// The terrain and its Y offset are cached on the first successful lookup. After that,
			// a replaced terrain is picked up only if the old one is destroyed, which makes it
			// compare equal to null.
			mTer = ZoneCreator.terrain ?? Terrain.activeTerrain;

			if (mTer != null)
				mTerOffset = mTer.transform.position.y;
		}
		// -5 is returned when there is no terrain.
		return (mTer != null) ? mTer.SampleHeight(pos) + mTerOffset : -5f;
	}

	/// <summary>
	/// Add a stat to a sorted list.
	/// </summary>

	static public void AddStat (System.Collections.Generic.List<NamedInt> list, string name, int val)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == name)
			{
				list[i].value += val;
				return;
			}
		}
		list.Add(new NamedInt(name, val));
	}

	/// <summary>
	/// Get the specified stat.
	/// </summary>

	static public int GetStat (System.Collections.Generic.List<NamedInt> list, string name)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == name)
			{
				return list[i].value;
			}
		}
		return 0;
	}

	/// <summary>
	/// Replace a stat in a sorted list.
	/// </summary>

	static public void SetStat (System.Collections.Generic.List<NamedInt> list, string name, int value)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == name)
			{
				list[i].value = value;
				return;
			}
		}
		list.Add(new NamedInt(name, value));
	}

	/// <summary>
	/// Multiply the specified stat by the specified value.
	/// </summary>

	static public void MultiplyStat (System.Collections.Generic.List<NamedInt> list, string name, float multiplier)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			if (list[i].name == name)
			{
				list[i].value = Mathf.RoundToInt(list[i].value * multiplier);
				return;
			}
		}
	}

	/// <summary>
	/// Get a sorted list of stats from two items.
	/// </summary>

	static System.Collections.Generic.List<NamedInt> GetSortedStats (PlayerItem a, PlayerItem b)
	{
		var list = new System.Collections.Generic.List<NamedInt>();

		if (a != null && a.hasRequiredMods && a.stats != null)
		{
			for (int i = 0; i < a.stats.Length; ++i)
			{
				var stat = a.stats[i];
				if (stat.value == 0 || stat.name == "Level") continue;
				// SetStat overwrites, so a duplicate stat name in one item keeps only its last
				// value.
				SetStat(list, stat.name, (int)stat.value);
			}
		}

		if (b != null && b.hasRequiredMods && b.stats != null)
		{
			for (int i = 0; i < b.stats.Length; ++i)
			{
				var stat = b.stats[i];
				if (stat.value == 0 || stat.name == "Level") continue;
				// Stats that only the compared item has are added with value 0, so the listing
				// shows what this item lacks.
				if (GetStat(list, stat.name) == 0) SetStat(list, stat.name, 0);
			}
			list.Sort(CompareStats);
		}
		return list;
	}

	/// <summary>
	/// Compare the two named integers.
	/// </summary>

	static int CompareStats (NamedInt a, NamedInt b) { return a.name.CompareTo(b.name); }

	static string GetStatValue (NamedInt stat)
	{
		if (stat.name == specDefense ||
			stat.name == specOffense ||
			stat.name == specSupport)
		{
			// Specialization stats are shown negated and scaled by 10: a value of -2 shows as
			// "+20%", and a value of 3 shows as "-30%".
			return (stat.value < 0) ? "+" + (-stat.value * 10) + "%" : (-stat.value * 10) + "%";
		}
		return stat.value.ToString();
	}

	static string GetStatName (NamedInt stat)
	{
		if (stat.name == specDefense ||
			stat.name == specOffense ||
			stat.name == specSupport)
		{
			return Localization.Get(stat.name) + " (T)";
		}
		return Localization.Get(stat.name);
	}

	/// <summary>
	/// Get a formatted string list of stats.
	/// </summary>

	static public string GetItemStats (PlayerItem item, PlayerItem compareTo = null)
	{
		if (item == null) return "Null item";
		string text = string.Empty;

		if (item.stats != null && item.hasRequiredMods && item.type != "Shipment")
		{
			var list = GetSortedStats(item, compareTo);
			int sum = item.statSum;
			int count = 0;

			for (int i = 0, imax = list.Count; i < imax; ++i)
			{
				var stat = list[i];
				if (!string.IsNullOrEmpty(text)) text += "\n";

				if (compareTo != null)
				{
					// When comparing, a stat is red if it is below the other item's value and
					// green if it is equal or higher.
					if (stat.value < compareTo.GetStat(stat.name, 0)) text += "[c][990000]" + GetStatValue(stat) + "[-][/c] ";
					else text += "[c][006600]" + GetStatValue(stat) + "[-][/c] ";
				}
				else if (stat.value < 0) text += "[c][990000]" + GetStatValue(stat) + "[-][/c] ";
				else text += "[c][006600]" + GetStatValue(stat) + "[-][/c] ";

				text += GetStatName(stat);
				++count;
			}

			// The sum line is shown only when there are at least two listed stats.
			if (sum > 0 && count > 1)
			{
				if (compareTo != null)
				{
					int otherSum = compareTo.statSum;
					text += "\n\n- " + Localization.Get("Sum") + ": ";

					if (sum < otherSum) text += "[c][990000]" + sum + "[-][/c] (No)";
					else text += "[c][006600]" + sum + "[-][/c] (Yes)";
				}
				else
				{
					text += "\n\n- " + Localization.Get("Sum") + ": " + sum;
				}
			}
		}

		if (!string.IsNullOrEmpty(item.info))
		{
			if (!string.IsNullOrEmpty(text)) text += "\n\n";
			text += "[ffcc00]" + item.info + "[-]";
		}
		// Converts escaped "\n" sequences coming from data into real newlines.
		return text.Replace("\\n", "\n");
	}

	[System.Diagnostics.DebuggerHidden, System.Diagnostics.DebuggerStepThrough]
	static public float HullToHealth (float hull)	{ return hull * 25f; }
	[System.Diagnostics.DebuggerHidden, System.Diagnostics.DebuggerStepThrough]
	static public float HealthToHull (float hull)	{ return hull / 25f; }
	[System.Diagnostics.DebuggerHidden, System.Diagnostics.DebuggerStepThrough]
	static public float SailsToHealth (float sails)	{ return sails * 25f; }

	/// <summary>
	/// The starting value of -100 only makes the first read differ from any real level, so the
	/// first call always computes the value.
	/// </summary>
	static int mLastLevel = -100;
	static float mRelativeStat;

	/// <summary>
	/// Base value used for the stat scaling.
	/// </summary>

	static public float baseStatValue
	{
		get
		{
			int lvl = GameZone.challengeLevel;

			if (mLastLevel != lvl)
			{
				mLastLevel = lvl;
				// Level 0 gives 100 + 1 * 20 = 120, and level 4 gives 100 + 2 * 20 = 140. The
				// value is cached per challenge level so it is recomputed only when that level
				// changes.
				mRelativeStat = 100f + (1f + (lvl * 0.25f)) * 20f;
			}
			return mRelativeStat;
		}
	}

	/// <summary>
	/// Price multiplier based on the gold stat.
	/// </summary>

	static public float GetPriceReduction (float stat)
	{
		float b = baseStatValue;
		float diff = (stat - b) / b;

		if (diff < 0f)
		{
			diff = 1f + diff;
			diff *= diff;
			return Mathf.Lerp(1.2f, 1f, diff);
		}
		else
		{
			diff = Mathf.Max(0f, 1f - diff * 0.25f);
			diff *= diff;
			return Mathf.Lerp(0.8f, 1f, diff);
		}
	}

	/// <summary>
	/// Damage taken multiplier based on stats.
	/// </summary>

	static public float GetDamageReduction (float stat)
	{
		float b = baseStatValue;
		float diff = (stat - b) / b;

		if (diff < 0f)
		{
			diff = 1f + diff;
			diff *= diff;
			return Mathf.Lerp(1.5f, 1f, diff);
		}
		else
		{
			diff = Mathf.Max(0f, 1f - diff * 0.25f);
			diff *= diff;
			return Mathf.Lerp(0.25f, 1f, diff);
		}
	}

	/// <summary>
	/// Calculate critical strike chance based on stats.
	/// </summary>

	static public float GetCritChance (float stat)
	{
		float b = baseStatValue;
		float diff = (stat - b) / b;

		if (diff < 0f)
		{
			diff = 1f + diff;
			diff *= diff;
			// Below base the result is negative, down to -0.5 at stat 0, so a low stat can lower
			// crit chance below whatever this value is added to. At base the result is 0.
			return -Mathf.Lerp(0.5f, 0f, diff);
		}
		else
		{
			diff = Mathf.Max(0f, 1f - diff * 0.25f);
			diff *= diff;
			return Mathf.Lerp(0.75f, 0f, diff);
		}
	}

	/// <summary>
	/// Calculate the cannon fire deviation angle.
	/// </summary>

	static public float GetDeviationAngle (float stat)
	{
		float b = baseStatValue;
		float diff = (stat - b) / b;

		if (diff < 0f)
		{
			diff = 1f + diff;
			diff *= diff;
			return Mathf.Lerp(16f, 7f, diff);
		}
		else
		{
			// This uses a factor of 0.5 rather than 0.25, so the best deviation of 1 degree is
			// reached at twice the base value instead of five times it.
			diff = Mathf.Max(0f, 1f - diff * 0.5f);
			diff *= diff;
			return Mathf.Lerp(1f, 7f, diff);
		}
	}

	/// <summary>
	/// Calculate the ship's movement speed in meters per second based on the specified stat.
	/// 1 unit is 1 meter in Unity.
	/// </summary>

	static public float GetMovementSpeed (float stat)
	{
		float b = baseStatValue;
		float diff = (stat - b) / b;

		if (diff < 0f)
		{
			diff = 1f + diff;
			diff *= diff;
			return Mathf.Lerp(3f, 4f, diff);
		}
		else
		{
			diff = Mathf.Max(0f, 1f - diff * 0.25f);
			diff *= diff;
			return Mathf.Lerp(7f, 4f, diff);
		}
	}

	/// <summary>
	/// Get the multiplier for cannon's range.
	/// </summary>

	static public float GetRangeMultiplier (float stat)
	{
		float b = baseStatValue;
		float diff = (stat - b) / b;

		if (diff < 0f)
		{
			diff = 1f + diff;
			diff *= diff;
			return Mathf.Lerp(0.65f, 1f, diff);
		}
		else
		{
			// With a factor of 0.35 the best value of 2x is reached when diff = 1/0.35, about
			// 2.86, which is a stat of about 3.86 times base.
			diff = Mathf.Max(0f, 1f - diff * 0.35f);
			diff *= diff;
			return Mathf.Lerp(2f, 1f, diff);
		}
	}

	/// <summary>
	/// Get the mobility multiplier based on the specified stat.
	/// </summary>

	static public float GetMobilityFactor (float stat)
	{
		float b = baseStatValue;
		float diff = (stat - b) / b;

		if (diff < 0f)
		{
			diff = 1f + diff;
			diff *= diff;
			return Mathf.Lerp(0.65f, 1f, diff);
		}
		else
		{
			diff = Mathf.Max(0f, 1f - diff * 0.35f);
			diff *= diff;
			return Mathf.Lerp(2f, 1f, diff);
		}
	}

	/// <summary>
	/// Format the specified time in MM:SS.
	/// </summary>

	static public string FormatTime (int sec)
	{
		// For negative input, division truncates toward zero, so -5 gives "0:0-5".
		int min = sec / 60;
		sec -= min * 60;
		return min + ":" + ((sec < 10) ? "0" + sec : sec.ToString());
	}

	/// <summary>
	/// Generate a text tag for the level.
	/// </summary>

	static public string FormatLevel(int level)
	{
		return "(TP) " + level;
	}

	static public string GetSpecialization (int id)
	{
		if (id == 1) return Localization.Get(specOffense);
		if (id == 2) return Localization.Get(specSupport);
		return Localization.Get(specDefense);
	}

	static public string statHull		= "Hull";
	static public string statSails		= "Sails";
	static public string statSpeed		= "Speed";
	static public string statMobility	= "Mobility";
	static public string statDamage		= "Damage";
	static public string statAccuracy	= "Accuracy";
	static public string statRange		= "Range";
	static public string statDiplomacy	= "Diplomacy";
	static public string statCrit		= "Crit";
	static public string statArmor		= "Armor";
	static public string statCorrosive	= "Corrosive";
	static public string statExplosive	= "Explosive";
	static public string statPiercing	= "Piercing";
	static public string statShredding	= "Shredding";
	static public string statSticky		= "Sticky";

	static public string specDefense	= "Defense";
	static public string specOffense	= "Offense";
	static public string specSupport	= "Support";

	/// <summary>
	/// Locate a valid node closest to the specified position.
	/// </summary>

	static public PFNode FindClosestValidNode (Vector3 pos, float minHeight, float maxHeight, float maxDistance,
		bool simpleHeightCheck = true, bool mustBeReachable = true, bool ignoreObstacles = true)
	{
		if (Pathfinding.instance == null) return null;
		var node = Pathfinding.instance.FindClosestValidNode(pos, minHeight, maxHeight, simpleHeightCheck, mustBeReachable, ignoreObstacles);
		if (node == null) return null;
		var dist = GetFlatSqrDistance(pos, node.pos);
		// The comparison is flat, ignoring height, and strict: a node at exactly maxDistance is
		// rejected.
		return (dist < maxDistance * maxDistance) ? node : null;
	}

	/// <summary>
	/// Debug log.
	/// </summary>

	static public void Log (string text, string file = "Debug/wwlog.txt")
	{
		var fullPath = TNet.Tools.GetDocumentsPath(file);
		var dir = Path.GetDirectoryName(fullPath);
		if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

		var sw = new StreamWriter(fullPath, true);
		sw.WriteLine(text);
		sw.Close();
	}

	static string mKey;

	/// <summary>
	/// Get the admin key.
	/// </summary>

	static public string GetAdminKey ()
	{
		var list = new TNet.List<string>();
		TNet.Tools.LoadList("ServerConfig/admin.txt", list);

		// If the file is empty, the local Steam ID becomes the key and is saved to the file.
		if (list.size == 0)
		{
			list.Add(Steam.steamID);
			TNet.Tools.SaveList("ServerConfig/admin.txt", list);
		}

		return list[0];
	}

	/// <summary>
	/// Admin key present on the server.
	/// </summary>

	static public string adminKey
	{
		get
		{
			// The key is loaded once and cached. Later changes to the file are not seen unless the
			// setter is used.
			if (mKey == null) mKey = GetAdminKey();
			return mKey;
		}
		set
		{
			mKey = value;

			var list = new TNet.List<string>();
			TNet.Tools.LoadList("ServerConfig/admin.txt", list);

			if (list.size > 0)
			{
				// Only the first line is the key, and any other lines in the file are kept.
				list[0] = value;
			}
			else
			{
				list.Add(value);
			}
			
			TNet.Tools.SaveList("ServerConfig/admin.txt", list);
		}
	}

	/// <summary>
	/// Calculate the specified XP gain rate relative to 1f.
	/// </summary>

	static public float GetXpGainRate (float averageStatMultiplier)
	{
		if (averageStatMultiplier < 1f)
		{
			float min = (1f - averageStatMultiplier) / 0.2f;
			// Lerp clamps its t, so the rate stays within 0.65 to 1.4. Example: a multiplier of
			// 0.9 gives t = 0.5 and a rate of 1.2. Any multiplier of 0.8 or less gives 1.4, and
			// 1.2 or more gives 0.65.
			return Mathf.Lerp(1f, 1.4f, min);
		}
		else
		{
			float max = (averageStatMultiplier - 1f) / 0.2f;
			return Mathf.Lerp(1f, 0.65f, max);
		}
	}

	/// <summary>
	/// Find instances of http:// or https:// inside text and replace it with a UBB equivalent.
	/// </summary>

	static public bool ReplaceLink (ref string text, ref int index, string prefix)
	{
		// Must have a valid index
		if (index == -1) return false;

		// Locate the prefix
		index = text.IndexOf(prefix, index);

		// If not found, leave
		if (index == -1) return false;

		// Find the end of the link
		int linkEnd = index + prefix.Length;
		int end = text.IndexOf(' ', linkEnd);
		if (end == -1) end = text.Length;

		// Find the end of the domain
		int domainEnd = text.IndexOfAny(new char[] { '/', ' ' }, linkEnd);
		// When there is no '/' or space after the prefix, or the domain would be empty, the link
		// is skipped. Index moves 7 characters forward so the search continues past it.
		if (domainEnd == -1 || domainEnd == linkEnd)
		{
			index = index + 7;
			return true;
		}

		string before = text.Substring(0, index);
		string link = text.Substring(index, end - index);
		string after = text.Substring(end);
		string domain = text.Substring(linkEnd, domainEnd - linkEnd);

		text = before + "[url=" + link + "][u]" + domain + "[/u][/url]";
		// Index is set to just after the inserted markup so the next search starts after it. This
		// keeps the same link from being wrapped again.
		index = text.Length;
		text += after;
		return true;
	}

	/// <summary>
	/// Replace the specified keyword with a hyperlink to the specified destination.
	/// </summary>

	static public bool InsertHyperlink (ref string text, ref int index, string keyword, string link)
	{
		// Locate the keyword
		int start = text.IndexOf(keyword, index, System.StringComparison.CurrentCultureIgnoreCase);

		// If not found, leave
		if (start == -1) return false;

		string before = text.Substring(0, start);
		string linkS = "[url=" + link + "][u]";
		string inner = text.Substring(start, keyword.Length) + "[/u][/url]";
		string after = text.Substring(start + keyword.Length);

		text = before + linkS + inner;
		index = text.Length;
		text += after;
		return true;
	}

	/// <summary>
	/// Replace all URLs and external hyperlink keywords with UBB links.
	/// </summary>

	static public void ReplaceLinks (ref string text)
	{
		// Replace all URLs with links
		for (int i = 0; i < text.Length; ) if (!ReplaceLink(ref text, ref i, "http://")) break;
		for (int i = 0; i < text.Length; ) if (!ReplaceLink(ref text, ref i, "https://")) break;

		// Replace all instances of the word "patch notes" with links
		for (int i = 0; i < text.Length; )
		{
			if (!InsertHyperlink(ref text, ref i, "patch notes", "https://patchnotes.example/changelog")) break;
		}

		// Replace all instances of the word "change log" with links
		for (int i = 0; i < text.Length; )
		{
			if (!InsertHyperlink(ref text, ref i, "change log", "https://patchnotes.example/changelog")) break;
		}

		// Replace all instances of the word "version notes" with links
		for (int i = 0; i < text.Length; )
		{
			if (!InsertHyperlink(ref text, ref i, "version notes", "https://patchnotes.example/changelog")) break;
		}
	}

	/// <summary>
	/// Convert the specified steam ID into a hyperlink.
	/// </summary>

	static public string GetLinkToSteamProfile (string sid)
	{
		return "[url=http://steamcommunity.com/profiles/" + sid + "][u]" + sid + "[/u][/url]";
	}

	/// <summary>
	/// Combine a list of skinned mesh renderers into one.
	/// </summary>

	static public SkinnedMeshRenderer Combine (TNet.List<SkinnedMeshRenderer> list)
	{
		var parent = list[0].transform.parent;
		Material[] mats = null;

		var boneList = new TNet.List<Transform>();
		var bones = new TNet.List<BoneWeight>();
		var bindPoses = new TNet.List<Matrix4x4>();
		var combins = new TNet.List<CombineInstance>();
		var boneMap = new System.Collections.Generic.Dictionary<Transform, int>();

		for (int i = 0; i < list.size; ++i)
		{
			// Each stat curve first computes diff = (stat - b) / b, the stat's offset from
			// baseStatValue as a fraction of it. Below base, (1 + diff)^2 fades from the worst
			// value at stat 0 up to the neutral value at base. Above base, (1 - diff*k)^2 fades
			// toward the best value, which is reached once diff = 1/k. Example for crit with b =
			// 125: at stat 250, diff = 1, so (1 - 0.25)^2 = 0.5625 and the result is Lerp(0.75, 0,
			// 0.5625), about 0.33.
			var ml = list[i];

			if (mats == null)
			{
				mats = ml.sharedMaterials;
			}
			else
			{
				bool differentMaterials = true;
				var linkMats = ml.sharedMaterials;

				if (linkMats.Length == mats.Length)
				{
					differentMaterials = false;

					for (int j = 0; j < linkMats.Length; ++j)
					{
						if (linkMats[j] != mats[j])
						{
							differentMaterials = true;
							break;
						}
					}
				}

				if (differentMaterials)
				{
					Debug.LogError("The selected renderers need to use the same materials before they can be combined.");
					return null;
				}
			}

			var mesh = ml.sharedMesh;
			var mlBones = ml.bones;
			var mlBonesWeights = mesh.boneWeights;
			var mlBindPoses = mesh.bindposes;
			// Falls back to the first bind pose when rootBone is not among the bones.
			var linkTrans = mlBindPoses[0];
			var root = ml.rootBone;

			for (int b = 0, bmax = mlBones.Length; b < bmax; ++b)
			{
				var ob = mlBones[b];
				if (ob == root) linkTrans = mlBindPoses[b];

				int index;

				if (!boneMap.TryGetValue(ob, out index))
				{
					// Add the bone to the final list
					index = boneList.size;
					boneList.Add(ob);
					// The bind pose comes from the bone's current world-to-local matrix, not from
					// the mesh's bindposes. This means the renderers must be combined in their
					// current pose.
					bindPoses.Add(ob.worldToLocalMatrix);
				}

				// Map the old bone to the new one using the final list
				boneMap[ob] = index;
			}

			// Update the bone links for each bone weight in the renderer
			for (int j = 0, jmax = mlBonesWeights.Length; j < jmax; ++j)
			{
				// New bone weights
				var bw = mlBonesWeights[j];

				var onNode0 = mlBones[bw.boneIndex0];
				var onNode1 = mlBones[bw.boneIndex1];
				var onNode2 = mlBones[bw.boneIndex2];
				var onNode3 = mlBones[bw.boneIndex3];

				// Indices are remapped into the merged bone list, so a bone shared by several
				// renderers appears only once.
				bw.boneIndex0 = boneMap[onNode0];
				bw.boneIndex1 = boneMap[onNode1];
				bw.boneIndex2 = boneMap[onNode2];
				bw.boneIndex3 = boneMap[onNode3];
				bones.Add(bw);
			}

			CombineInstance ci;
			ci = new CombineInstance();
			ci.mesh = mesh;
			// This transform bakes each mesh into the space the merged bind poses expect.
			ci.transform = (root != null) ? root.localToWorldMatrix * linkTrans : (mlBones[0].localToWorldMatrix * linkTrans);
			combins.Add(ci);

			// Turn off the old skinned mesh renderer and its object
			ml.gameObject.SetActive(false);
		}

		// Combine all mesh filters into a single instance
		var finalMesh = new Mesh();
		finalMesh.name = Mathf.Abs(finalMesh.GetInstanceID()).ToString();
		finalMesh.CombineMeshes(combins.ToArray());

		// Create a new game object to house the newly combined skinned mesh renderer
		var newGO = new GameObject();
		newGO.name = "Mesh " + finalMesh.name;
		newGO.layer = list[0].gameObject.layer;

		if (parent != null)
		{
			var newTrans = newGO.transform;
			newTrans.parent = parent;
			newTrans.localPosition = Vector3.zero;
			newTrans.localRotation = Quaternion.identity;
			newTrans.localScale = Vector3.one;
		}

		var newRender = newGO.AddComponent<SkinnedMeshRenderer>();
		newRender.sharedMesh = finalMesh;
		newRender.sharedMaterials = mats;
		newRender.bones = boneList.ToArray();
		// The bone weights are set after CombineMeshes, in the same renderer order, so they line
		// up with the concatenated vertices.
		finalMesh.boneWeights = bones.ToArray();
		finalMesh.bindposes = bindPoses.ToArray();
		finalMesh.RecalculateBounds();
		return newRender;
	}

	/// <summary>
	/// Combine a list of mesh renderers into one.
	/// </summary>

	static public MeshRenderer Combine (TNet.List<MeshRenderer> list)
	{
		var meshes = new TNet.List<MeshFilter>();

		// Renderers without a MeshFilter are removed, so list[i] and meshes[i] stay aligned in the
		// loop below.
		for (int i = 0; i < list.size;)
		{
			var rd = list[i];
			var mf = rd.GetComponent<MeshFilter>();

			if (mf != null)
			{
				meshes.Add(mf);
				++i;
			}
			else list.RemoveAt(i);
		}

		if (meshes.size < 2)
		{
			Debug.LogError("You need to select at least two mesh filters before you are able to combine them.");
			return null;
		}

		// Get the parent's transform
		Transform parent = meshes[0].transform.parent;
		Matrix4x4 myMatrix = (parent != null) ? parent.worldToLocalMatrix : Matrix4x4.identity;

		// Create an array of the combination instances that's the size of the mesh filter list
		CombineInstance[] combins = new CombineInstance[meshes.size];

		Material[] mats = null;

		for (int i = 0; i < meshes.size; ++i)
		{
			var rd = list[i];

			if (mats == null)
			{
				mats = rd.sharedMaterials;
			}
			else
			{
				bool differentMaterials = true;
				var linkMats = rd.sharedMaterials;

				if (linkMats.Length == mats.Length)
				{
					differentMaterials = false;

					for (int j = 0; j < linkMats.Length; ++j)
					{
						if (linkMats[j] != mats[j])
						{
							differentMaterials = true;
							break;
						}
					}
				}

				if (differentMaterials)
				{
					Debug.LogError("The selected renderers need to use the same materials before they can be combined.", rd);
					return null;
				}
			}

			// Calculate the relative matrix
			Matrix4x4 relativeMat = rd.transform.localToWorldMatrix;
			combins[i].mesh = meshes[i].sharedMesh;
			// Vertices are brought into the parent's local space, and the new object is placed at
			// the parent's origin to match.
			combins[i].transform = myMatrix * relativeMat;

			// Turn off the old mesh renderer and its object
			rd.gameObject.SetActive(false);
		}

		// Combine all mesh filters into a single instance
		Mesh finalMesh = new Mesh();
		finalMesh.name = Mathf.Abs(finalMesh.GetInstanceID()).ToString();
		finalMesh.CombineMeshes(combins);
		
		// Create a new game object to house the newly combined mesh filter and mesh renderer
		var newGO = new GameObject();
		newGO.name = "Mesh " + finalMesh.name;

		if (parent != null)
		{
			var newTrans = newGO.transform;
			newTrans.parent = parent;
			newTrans.localPosition = Vector3.zero;
			newTrans.localRotation = Quaternion.identity;
			newTrans.localScale = Vector3.one;
		}

		// Add the necessary components to turn the above created game object into a usable mesh
		var filter = newGO.AddComponent<MeshFilter>();
		filter.sharedMesh = finalMesh;

		var render = newGO.AddComponent<MeshRenderer>();
		render.sharedMaterials = mats;
		return render;
	}
}
