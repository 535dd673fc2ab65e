/*
 * Holds one inventory item: its name, type, quality, gold, named stats, salvage results,
 * attachable script names, a free-form data node and a quest node. From these it derives the
 * display caption, color, level and upgrade cost. It reads and writes itself through both a binary
 * stream and a DataNode tree. Every mutator snapshots GlobalManager.assemblyMods into
 * mRequiredMods, and serialization stores that list under a "Mods" child of data. On load,
 * RestoreMods reads the list back and clears mHasRequiredMods when those mods are absent; while
 * that flag is false, mutators do nothing and stat readers return defaults.
 */
using System.IO;
using System;
using UnityEngine;
using TNet;

[Serializable]
public class PlayerItem : IDataNodeSerializable, IBinarySerializable
{
	public string name = "Junk";
	public string icon = "Item - Crates";
	public string type;
	public int quality; // Color group
	public string info;

	/// <summary>
	/// Stored capped by the gold setter so it fits the ushort that Serialize writes.
	/// </summary>
	[NonSerialized] int mGold;

	/// <summary>
	/// Looked up by name with a linear scan in the static Get; an entry named "Level" is skipped by
	/// the stat sums.
	/// </summary>
	internal Resource[] stats;
	internal Resource[] salvage;
	internal string[] attachables;
	/// <summary>
	/// Holds keyed flags such as "bound" and "stamp", and briefly the "Mods" list while the item is
	/// serialized.
	/// </summary>
	internal DataNode data;
	/// <summary>
	/// When its value is a List&lt;PlayerItem&gt;, the item acts as a bundle of those items (see
	/// isBundle and Validate).
	/// </summary>
	public DataNode quest;
	[NonSerialized] List<GlobalManager.Mod> mRequiredMods;
	/// <summary>
	/// Set to false only by RestoreMods, when the saved mod list is not loaded; it gates every
	/// mutator.
	/// </summary>
	[NonSerialized] bool mHasRequiredMods = true;

	public PlayerItem()
	{
		mRequiredMods = GlobalManager.assemblyMods;
		mHasRequiredMods = true;
	}

	/// <summary>
	/// Amount of gold associated with this item.
	/// </summary>

	public int gold
	{
		get	{ return mGold; }
		set
		{
			if (hasRequiredMods)
			{
				// Capped at 65535 so the value survives the ushort cast in Serialize.
				mGold = Mathf.Min(65535, value);
				mRequiredMods = GlobalManager.assemblyMods;

				// Don't save the list of mods if it's empty
				if (mRequiredMods != null && mRequiredMods.size == 0) mRequiredMods = null;
			}
		}
	}

	/// <summary>
	/// Whether this item uses mods that aren't currently available.
	/// </summary>

	public bool hasRequiredMods { get { return mHasRequiredMods; } }

	/// <summary>
	/// Whether this item can be given to someone else.
	/// </summary>

	public bool canBeGiven
	{
		get
		{
			if (!mHasRequiredMods) return false;
			// The setter stores the inverse, so canBeGiven = false writes "bound" = true; both do
			// nothing while required mods are missing.
			if (Get<bool>("bound")) return false;
			if (quest != null) return false;
			return true;
		}
		set { Set("bound", !value); }
	}

	/// <summary>
	/// Whether this item is bound to a specific player (has previously been bound).
	/// </summary>

	public bool boundToAnother
	{
		get
		{
			if (Get<bool>("bound"))
			{
				// Expected stamp
				long serverStamp = MyPlayer.Get<long>("stamp");
				// The item's own stamp defaults to the player's, so a bound item without a stamp
				// counts as bound to this player.
				if (Get<long>("stamp", serverStamp) != serverStamp) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Whether this item is a bundle of items.
	/// </summary>

	public bool isBundle
	{
		get { return (quest != null &&
			quest.value is List<PlayerItem> &&
			(string.IsNullOrEmpty(type) || type == "Cargo")); }
	}

	/// <summary>
	/// Gear can be identified by its color.
	/// </summary>

	public Color color
	{
		get
		{
			// Qualities 7 to 15 each have a fixed color, and any other value falls back to a light
			// grey; quality 10, for example, gives white.
			switch (quality)
			{
				case 7:  return new Color(0.4f, 0.4f, 0.4f);
				case 8:  return new Color(0.6f, 0.6f, 0.6f);
				case 9:  return new Color(0.8f, 0.8f, 0.8f);
				case 10: return Color.white;
				case 11: return new Color32(167, 255, 000, 255);
				case 12: return new Color32(000, 255, 181, 255);
				case 13: return new Color32(000, 128, 255, 255);
				case 14: return new Color32(197, 064, 255, 255);
				case 15: return new Color32(255, 130, 000, 255);
			}
			return new Color(0.75f, 0.75f, 0.75f);
		}
	}

	/// <summary>
	/// Name of the item.
	/// </summary>

	public string caption
	{
		get
		{
			if (!string.IsNullOrEmpty(type))
			{
				if (type == "Symbol") return string.Empty;

				if (type == "Dye" || type == "Paint")
				{
					// Dye and Paint show the color parsed from info rather than a localized name.
					Color c = NGUIText.ParseColor(info, 0);
					return c.ToString();
				}

				if (type == "Cargo") return Localization.Get("Cargo");
				if (type == "Shipment") return Localization.Get("Shipment");
				if (type == "Tool") return Localization.Get("Tool");
				if (type == "Flag") return Localization.Get("Flag");

				// Quality 13 gives 3 stars, so the caption ends with " (+3)"; qualities of 10 or
				// less get no suffix.
				int stars = quality - 10;
				// The key type + " Item" is formatted with the localized type + quality, for
				// example "Hull" and "Hull12".
				string s = Localization.Format(type + " Item", Localization.Get(type + quality));
				int lvl = level;

				// Types whose level is -1 get no talent-point prefix.
				if (lvl != -1)
				{
					s = "(TP) " + talentPointRequirement + " " + s;
				}

				if (quality > 10)
				{
					s += " (+" + stars + ")";
				}

				// Prefixes an NGUI color tag when the item's level is above a third of the
				// player's talent points.
				if (lvl > MyPlayer.talentPoints / 3)
				{
					s = "[c][840000]" + s;
				}

				return s;
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// The name of the highest valued stat on the item. Generally used for determining quality.
	/// </summary>

	public string highestStat
	{
		get
		{
			if (stats != null && hasRequiredMods)
			{
				// Ties keep the first stat found; the result is null when stats hold only "Level".
				int value = int.MinValue;
				string highest = null;

				for (int i = 0, imax = stats.Length; i < imax; ++i)
				{
					Resource res = stats[i];

					// Skip item level
					if (res.name == "Level") continue;

					if (res.value > value)
					{
						value = res.value.revealed;
						highest = res.name;
					}
				}
				return highest;
			}
			return null;
		}
	}

	/// <summary>
	/// Total cost of the item in gold required to bring its value to the specified quality level.
	/// </summary>
	public static int CalculateGoldToUpgrade (int quality, int statSum, int level)
	{
		// Each quality step above 10 multiplies gold by 1 + prestige while prestige decays by 0.8.
		// For statSum 100 and quality 12: gold 200, then ×4 = 800 (prestige 2.4), then ×3.4 =
		// 2720.
		float prestige = 3f;
		float gold = statSum * 2f;

		for (int i = 10; i < quality; ++i)
		{
			gold *= (1f + prestige);
			prestige *= 0.8f;
		}

		int diff = (MyPlayer.talentPoints / 3) - level;
		// Mathf.Lerp clamps its t, so a level at or above the player's (talent points / 3) costs
		// 20% and ten levels below costs full price. For example, diff 5 turns 2720 into 1632.
		gold = Mathf.Lerp(gold * 0.2f, gold, diff * 0.1f);
		return Mathf.RoundToInt(gold);
	}

	public int goldToUpgrade { get { return CalculateGoldToUpgrade(quality, statSum, level); } }

	/// <summary>
	/// Whether the item is capable of being bundled.
	/// </summary>

	public bool canBeBundled
	{
		get
		{
			return hasRequiredMods && (type == "Hull" || type == "Sails" || type == "Cannons" ||
				type == "Ammo" || type == "Crew" || type == "Captain" || type == "Specialist");
		}
	}

	/// <summary>
	/// How many talent points are required to upgrade this item to the next level.
	/// </summary>

	public int talentPointsToUpgrade { get { return 1; } }

	/// <summary>
	/// Sum of all item stats.
	/// </summary>

	public int statSum
	{
		get
		{
			int val = 0;

			if (stats != null && hasRequiredMods)
			{
				for (int i = 0; i < stats.Length; ++i)
				{
					Resource res = stats[i];
					// Zero-valued stats and the "Level" entry do not count toward the sum.
					if (res.value == 0 || res.name == "Level") continue;
					val += res.value.revealed;
				}
			}
			return val;
		}
	}

	/// <summary>
	/// Item level is determined from the stat sum and prestige (quality) of the item.
	/// </summary>

	public int level
	{
		get
		{
			float baseStat = GameConfig.GetBaseItemStatSum(type);
			// A base stat sum of 1 marks a type without levels, and callers treat the returned -1
			// as "no level".
			if (baseStat == 1f) return -1;
			return GameConfig.GetItemLevel(statSum, quality, baseStat);
		}
	}

	public int talentPointRequirement { get { return GameTools.LevelToTalentPoints(level); } }

	/// <summary>
	/// Both overloads return the default when the item has no data node yet.
	/// </summary>
	public T Get<T> (string name) { return (data != null ? data.GetChild<T>(name) : default(T)); }
	public T Get<T> (string name, T def) { return (data != null ? data.GetChild<T>(name, def) : def); }

	public void Set (string name, object val)
	{
		if (mHasRequiredMods)
		{
			// The data node is created on the first write.
			if (data == null) data = new DataNode("Data");
			data.SetChild(name, val);
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Make the current item to appear as and behave as if its level was the specified value.
	/// </summary>

	public void MakeLevel (int lvl)
	{
		// Rescales each stat by the ratio of the target-level multiplier to the current one. For
		// example, a stat of 100 with mult 1.5 and myMult 1.0 becomes 150. Stats below 10 are left
		// unchanged.
		if (mHasRequiredMods)
		{
			float baseStat = GameConfig.GetBaseItemStatSum(type);
			if (baseStat == 1f) return;
			int myLvl = GameConfig.GetItemLevel(statSum, quality, baseStat);

			float myMult = GameConfig.GetItemStatMultiplier(myLvl, quality, baseStat);
			float mult = GameConfig.GetItemStatMultiplier(lvl, quality, baseStat);

			for (int i = 0; i < stats.Length; ++i)
			{
				Resource res = stats[i];
				if (res.value.revealed < 10) continue;
				int val = res.value.revealed;
				if (val > 5) val = Mathf.FloorToInt(val * mult / myMult);
				res.value = new ObsInt(val);
			}
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Ensures that the item does not have invalid (corrupt) data.
	/// </summary>

	public int Validate ()
	{
		int count = 0;

		// The three spec stats must each be -1, 0 or 1 and sum to zero; for example 1, -1, 0
		// passes, while 1, 1, 0 is reset to all zeros.
		int offense = GetStat(GameTools.specOffense, 0);
		int support = GetStat(GameTools.specSupport, 0);
		int defense = GetStat(GameTools.specDefense, 0);

		if (offense + support + defense != 0 ||
			Mathf.Abs(offense) > 1 || Mathf.Abs(support) > 1 || Mathf.Abs(defense) > 1)
		{
			SetStat(GameTools.specOffense, 0);
			SetStat(GameTools.specSupport, 0);
			SetStat(GameTools.specDefense, 0);
			++count;
		}
		else if (quest != null && quest.value is List<PlayerItem>)
		{
			List<PlayerItem> list = quest.Get<List<PlayerItem>>();

			foreach (PlayerItem item in list)
			{
				offense = item.GetStat(GameTools.specOffense, 0);
				support = item.GetStat(GameTools.specSupport, 0);
				defense = item.GetStat(GameTools.specDefense, 0);

				if (offense + support + defense != 0 ||
					Mathf.Abs(offense) > 1 ||
					Mathf.Abs(support) > 1 ||
					Mathf.Abs(defense) > 1)
				{
					item.SetStat(GameTools.specOffense, 0);
					item.SetStat(GameTools.specSupport, 0);
					item.SetStat(GameTools.specDefense, 0);
					++count;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Clear all item data.
	/// </summary>

	public void Clear ()
	{
		// Name, type, icon, info, gold and quality are kept; only the attached collections and the
		// mod tracking are reset.
		stats = null;
		salvage = null;
		attachables = null;
		data = null;
		mRequiredMods = null;
		mHasRequiredMods = true;
	}

	/// <summary>
	/// Cache-friendly resource access function.
	/// </summary>

	static Resource Get (ref Resource[] list, string name, bool createIfMissing)
	{
		// Returns the first entry with a matching name. On a miss with createIfMissing, it appends
		// a zero-valued Resource by growing the array by one, which is why list is passed by ref.
		if (string.IsNullOrEmpty(name)) return null;

		if (list != null)
		{
			for (int i = 0, imax = list.Length; i < imax; ++i)
			{
				if (list[i].name == name) return list[i];
			}
		}

		if (!createIfMissing) return null;

		Resource res = new Resource(name, 0);

		if (list == null)
		{
			list = new Resource[1];
			list[0] = res;
		}
		else
		{
			Array.Resize(ref list, list.Length + 1);
			list[list.Length - 1] = res;
		}
		return res;
	}

	/// <summary>
	/// Whether this item meets the level requirement.
	/// </summary>

	public bool meetsLevelRequirement
	{
		get
		{
			int requirement = talentPointRequirement;
			// A requirement of 0 is always met without asking the player.
			return (requirement == 0 || MyPlayer.MeetsTalentRequirement(requirement));
		}
	}

	/// <summary>
	/// Return the value of the stat on the specified index.
	/// </summary>

	public int GetStatValue(int index) { return stats != null && index < stats.Length && hasRequiredMods ? stats[index].value.revealed : 0; }

	/// <summary>
	/// Get the value of the specified stat.
	/// </summary>

	public int GetStat (string statName, int defaultValue = 0)
	{
		if (!hasRequiredMods) return defaultValue;
		Resource res = Get(ref stats, statName, false);
		return (res != null) ? res.value.revealed : defaultValue;
	}

	/// <summary>
	/// Set the specified stat.
	/// </summary>

	public void SetStat (string statName, int value)
	{
		if (mHasRequiredMods)
		{
			// A missing stat is created at 0 first and then overwritten.
			Get(ref stats, statName, true).value.revealed = value;
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Add a value to the specified stat.
	/// </summary>

	public void AddStat (string statName, int value)
	{
		if (mHasRequiredMods)
		{
			Get(ref stats, statName, true).value.revealed += value;
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Set the specified item salvage result.
	/// </summary>

	public void SetSalvage (string resName, int value)
	{
		if (mHasRequiredMods)
		{
			Get(ref salvage, resName, true).value.revealed = value;
			mRequiredMods = GlobalManager.assemblyMods;
		}
	}

	/// <summary>
	/// Create an exact copy of the item.
	/// </summary>

	public PlayerItem Clone()
	{
		// The clone starts with required mods marked present and the current assembly mods,
		// because the copies go through SetStat and SetSalvage. A quality of 0 is stored as 10.
		PlayerItem pi = new PlayerItem();
		pi.name = name;
		pi.type = type;
		pi.icon = icon;
		pi.info = info;
		pi.mGold = mGold;
		pi.quality = (quality == 0 ? 10 : quality);

		if (stats != null)
		{
			for (int i = 0; i < stats.Length; ++i)
				pi.SetStat(stats[i].name, stats[i].value.revealed);
		}

		if (salvage != null)
		{
			for (int i = 0; i < salvage.Length; ++i)
				pi.SetSalvage(salvage[i].name, salvage[i].value.revealed);
		}

		if (attachables != null)
		{
			pi.attachables = new string[attachables.Length];
			for (int i = 0; i < attachables.Length; ++i) pi.attachables[i] = attachables[i];
		}

		if (data != null) pi.data = data.Clone();
		if (quest != null) pi.quest = quest.Clone();
		return pi;
	}

	/// <summary>
	/// Merges a stat into the list by name: it adds to the first entry with that name, or appends a
	/// new entry.
	/// </summary>
	static void AddStat (List<NamedInt> list, string statName, int statValue)
	{
		for (int i = 0; i < list.size; ++i)
		{
			NamedInt ni = list[i];

			if (ni.name == statName)
			{
				ni.value += statValue;
				return;
			}
		}
		list.Add(new NamedInt(statName, statValue));
	}

	public static void AddStat(System.Collections.Generic.List<NamedInt> list, string statName, int statValue)
	{
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			NamedInt ni = list[i];
			
			if (ni.name == statName)
			{
				ni.value += statValue;
				return;
			}
		}
		list.Add(new NamedInt(statName, statValue));
	}

	/// <summary>
	/// Add this item's stats to the provided list, scaling them down when the item's level exceeds the allowed level.
	/// </summary>

	public void AddStats(System.Collections.Generic.List<NamedInt> list, int playerLevel, int ignoreStatsAbove = -1)
	{
		// Writes one entry per stat into list, merging by name. Stats of 5 or less are never
		// scaled. When scaling does not apply, raw values are added.
		if (stats != null)
		{
			if (stats != null)
			{
				int itemLvl = level;
				bool forceScale = GameConfig.forceScaleStats;

				if (itemLvl != -1)
				{
					// In capped or forced mode the zone's challenge level is the reference, and
					// scaling starts only when the item is more than one level above it.
					if (forceScale || GameConfig.capPlayerStats)
					{
						int challengeLvl = GameZone.challengeLevel;
						if (forceScale || itemLvl > challengeLvl + 1)
						{
							// Different multipliers, meaning we need to scale all values
							float itemMult = GameConfig.GetItemCostMultiplier(itemLvl);
							float playerMult = GameConfig.GetItemCostMultiplier(challengeLvl);
							// With an item multiplier of 2 and a challenge multiplier of 1, scale
							// is 0.5, so a stat of 40 adds 20.
							float scale = playerMult / itemMult;

							for (int i = 0, imax = stats.Length; i < imax; ++i)
							{
								int val = GetStatValue(i);
								if (val > 5) val = Mathf.RoundToInt(val * scale);
								AddStat(list, stats[i].name, val);
							}
							return;
						}
					}
					else if (itemLvl > playerLevel)
					{
						// Different multipliers, meaning we need to scale all values
						float itemMult = GameConfig.GetItemCostMultiplier(itemLvl);
						float playerMult = GameConfig.GetItemCostMultiplier(playerLevel);

						for (int i = 0, imax = stats.Length; i < imax; ++i)
						{
							int val = GetStatValue(i);
							if (val > 5) val = Mathf.RoundToInt(val / itemMult * playerMult);
							AddStat(list, stats[i].name, val);
						}
						return;
					}
				}
			}

			for (int i = 0, imax = stats.Length; i < imax; ++i)
			{
				AddStat(list, stats[i].name, GetStatValue(i));
			}
		}
	}

	/// <summary>
	/// Set an attachable's state.
	/// </summary>

	public void SetAttachable (string scriptName, bool present)
	{
		// Keeps the array free of duplicates. Adding an existing name or removing a missing one
		// changes nothing, and removing the last name sets the array to null.
		if (mHasRequiredMods)
		{
			if (attachables != null)
			{
				for (int i = 0, imax = attachables.Length; i < imax; ++i)
				{
					if (attachables[i] == scriptName)
					{
						if (!present)
						{
							List<string> list = new List<string>();

							foreach (string s in attachables)
								if (s != scriptName)
									list.Add(s);

							attachables = (list.size == 0 ? null : list.ToArray());
						}
						return;
					}
				}

				if (present)
				{
					Array.Resize(ref attachables, attachables.Length + 1);
					attachables[attachables.Length - 1] = scriptName;
				}
			}
			else if (present) attachables = new string[] { scriptName };
		}
	}

	public bool HasAttachable (string scriptName)
	{
		if (attachables != null)
		{
			for (int i = 0, imax = attachables.Length; i < imax; ++i)
			{
				if (attachables[i] == scriptName) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Writes, in order: name, type, icon and info strings, gold as a ushort, quality as a byte,
	/// then count-prefixed stats, salvage and attachables. Next comes a data marker, with -1
	/// followed by the node or 0 for none, and finally quest. Deserialize reads back the same
	/// order.
	/// </summary>
	public void Serialize (BinaryWriter writer)
	{
		writer.Write(name);
		writer.Write(string.IsNullOrEmpty(type) ? string.Empty : type);
		writer.Write(string.IsNullOrEmpty(icon) ? string.Empty : icon);
		writer.Write(string.IsNullOrEmpty(info) ? string.Empty : info);
		writer.Write((ushort)mGold);
		writer.Write((byte)quality);

		int len = (stats != null) ? stats.Length : 0;
		Serialization.WriteInt(writer, len);

		for (int i = 0; i < len; ++i)
		{
			Resource res = stats[i];
			writer.Write(res.name);
			Serialization.WriteInt(writer, res.value.revealed);
		}

		len = (salvage != null) ? salvage.Length : 0;
		Serialization.WriteInt(writer, len);

		for (int i = 0; i < len; ++i)
		{
			Resource res = salvage[i];
			writer.Write(res.name);
			Serialization.WriteInt(writer, res.value.revealed);
		}

		len = (attachables != null) ? attachables.Length : 0;
		Serialization.WriteInt(writer, len);

		for (int i = 0; i < len; ++i)
		{
			writer.Write(attachables[i]);
		}

		// Writing updates data itself: the current mod list is put into it, or a stale "Mods"
		// child is removed and an emptied node is dropped.
		if (mRequiredMods != null && mRequiredMods.size > 0)
		{
			if (data == null) data = new DataNode("Data");
			data.SetChild("Mods", mRequiredMods);
		}
		else if (data != null)
		{
			data.RemoveChild("Mods");
			if (data.children.size == 0) data = null;
		}

		if (data != null)
		{
			Serialization.WriteInt(writer, -1);
			Serialization.WriteObject(writer, data);
		}
		else Serialization.WriteInt(writer, 0);

		Serialization.WriteObject(writer, quest);
	}

	/// <summary>
	/// A count of zero leaves the matching array null rather than empty.
	/// </summary>
	public void Deserialize (BinaryReader reader)
	{
		name = reader.ReadString();
		type = reader.ReadString();
		icon = reader.ReadString();
		info = reader.ReadString();
		mGold = reader.ReadUInt16();
		quality = reader.ReadByte();

		int len = Serialization.ReadInt(reader);

		if (len > 0)
		{
			List<Resource> list = new List<Resource>();

			for (int i = 0; i < len; ++i)
			{
				list.Add(new Resource(reader.ReadString(), Serialization.ReadInt(reader)));
			}
			stats = list.ToArray();
		}
		else stats = null;

		len = Serialization.ReadInt(reader);

		if (len > 0)
		{
			List<Resource> list = new List<Resource>();

			for (int i = 0; i < len; ++i)
			{
				list.Add(new Resource(reader.ReadString(), Serialization.ReadInt(reader)));
			}
			salvage = list.ToArray();
		}
		else salvage = null;

		len = Serialization.ReadInt(reader);

		if (len > 0)
		{
			List<string> list = new List<string>();

			for (int i = 0; i < len; ++i)
			{
				list.Add(reader.ReadString());
			}
			attachables = list.ToArray();
		}
		else attachables = null;

		// Reset before the data block, so an item saved without data counts as having its mods.
		mRequiredMods = null;
		mHasRequiredMods = true;

		len = Serialization.ReadInt(reader);

		// -1 means a DataNode follows. A positive count means that many strings follow, which are
		// read and discarded to keep the stream aligned.
		if (len == -1)
		{
			data = Serialization.ReadObject<DataNode>(reader);
			RestoreMods();
		}
		else if (len > 0)
		{
			for (int i = 0; i < len; ++i)
				reader.ReadString();
		}

		quest = Serialization.ReadObject<DataNode>(reader);
	}

	/// <summary>
	/// Moves the saved "Mods" list out of data into mRequiredMods and checks that those mods are
	/// loaded. Bundles never carry a mod list.
	/// </summary>
	void RestoreMods ()
	{
		mHasRequiredMods = true;

		if (data != null && !isBundle)
		{
			mRequiredMods = Get<List<GlobalManager.Mod>>("Mods");
			if (mRequiredMods != null)
			{
				mHasRequiredMods = GlobalManager.HasAssemblyMods(mRequiredMods, false);
				data.RemoveChild("Mods");
			}
		}
		else mRequiredMods = null;
	}

	/// <summary>
	/// Empty strings, zero gold and zero quality are left out. The data and quest nodes are added
	/// under their own names, and Deserialize looks them up as "Data" and "Quest".
	/// </summary>
	public void Serialize (DataNode node)
	{
		node.AddChild("name", name);
		if (!string.IsNullOrEmpty(type)) node.AddChild("type", type);
		if (!string.IsNullOrEmpty(icon)) node.AddChild("icon", icon);
		if (!string.IsNullOrEmpty(info)) node.AddChild("info", info);
		if (gold > 0) node.AddChild("gold", (ushort)gold);
		if (quality != 0) node.AddChild("quality", (byte)quality);

		if (stats != null && stats.Length > 0)
		{
			DataNode stat = node.AddChild("Stats");
			for (int i = 0, imax = stats.Length; i < imax; ++i)
			{
				Resource res = stats[i];
				stat.AddChild(res.name, res.value.revealed);
			}
		}

		if (salvage != null && salvage.Length > 0)
		{
			DataNode node2 = node.AddChild("Salvage");
			for (int i = 0, imax = salvage.Length; i < imax; ++i)
			{
				Resource res = salvage[i];
				node2.AddChild(res.name, res.value.revealed);
			}
		}

		if (attachables != null && attachables.Length > 0)
		{
			node.AddChild("Attach", attachables);
		}

		// Unlike the binary writer, this skips the mod list for bundles.
		if (mRequiredMods != null && mRequiredMods.size > 0 && !isBundle)
		{
			if (data == null) data = new DataNode("Data");
			data.SetChild("Mods", mRequiredMods);
		}
		else if (data != null)
		{
			data.RemoveChild("Mods");
			if (data.children.size == 0) data = null;
		}

		if (data != null) node.children.Add(data.Clone());
		if (quest != null) node.children.Add(quest.Clone());
	}

	public void Deserialize (DataNode node)
	{
		name = node.GetChild<string>("name");
		type = node.GetChild<string>("type");
		// A missing icon keeps the current value instead of becoming null.
		icon = node.GetChild<string>("icon", icon);
		info = node.GetChild<string>("info");
		mGold = node.GetChild<ushort>("gold", 0);
		quality = node.GetChild<byte>("quality", 0);

		DataNode child = node.GetChild("Stats");

		if (child != null)
		{
			stats = new Resource[child.children.size];

			for (int i = 0, imax = child.children.size; i < imax; ++i)
			{
				DataNode res = child.children[i];
				stats[i] = new Resource(res.name, res.Get<int>());
			}
		}

		bool bind = false;
		child = node.GetChild("Salvage");

		if (child != null)
		{
			salvage = new Resource[child.children.size];

			for (int i = 0, imax = child.children.size; i < imax; ++i)
			{
				DataNode res = child.children[i];
				salvage[i] = new Resource(res.name, res.Get<int>());
				// Any "xp" salvage entry marks the item as bound once loading finishes.
				if (res.name == "xp") bind = true;
			}
		}

		attachables = node.GetChild<string[]>("Attach", null);
		data = node.GetChild("Data");
		quest = node.GetChild("Quest");

		// RestoreMods must run first, so that "Mods" is stripped from data and the mod flag is
		// set; Validate and Set do nothing to stats or flags when mods are missing.
		RestoreMods();
		Validate();

		if (bind) Set("bound", true);
	}

	public override string ToString()
	{
		// Shows the item through the same DataNode layout that Serialize writes.
		DataNode node = new DataNode("Item");
		Serialize(node);
		return node.ToString();
	}
}
