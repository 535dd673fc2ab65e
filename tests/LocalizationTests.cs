using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DataNode = TNet.DataNode;
using Xunit;

/// <summary>
/// Localization.csv holds each key the game asks for: the literal keys of the code and the keys
/// it builds from a prefix and a value of Config or of the code.
/// </summary>

public class LocalizationTests
{
	/// <summary>
	/// The repository's folder, found above the test's build folder.
	/// </summary>

	static string Root ()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "src", "Game.csproj"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}

	/// <summary>
	/// The CSV's keys and texts, read as the stand-in reads them (rows with a key and an English text).
	/// </summary>

	static Dictionary<string, string> Csv ()
	{
		var texts = new Dictionary<string, string>();
		var reader = new ByteReader(File.ReadAllBytes(Path.Combine(Root(), "src", "Resources", "Localization.csv")));
		reader.ReadCSV();

		for (BetterList<string> row = reader.ReadCSV(); row != null; row = reader.ReadCSV())
			if (row.size > 1 && row[0] != "" && row[1] != "") texts[row[0]] = row[1];
		return texts;
	}

	/// <summary>
	/// The text of every script the game builds (src/ without the files Game.csproj removes, and start/).
	/// </summary>

	static List<KeyValuePair<string, string>> Sources ()
	{
		string root = Root();
		string removed = string.Join(";", Regex.Matches(File.ReadAllText(Path.Combine(root, "src", "Game.csproj")),
			"Compile Remove=\"([^\"]*)\"").Select(m => m.Groups[1].Value));

		return Directory.GetFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories)
			.Where(f => !removed.Split(';').Contains(Path.GetFileName(f)))
			.Concat(Directory.GetFiles(Path.Combine(root, "start"), "*.cs"))
			.Select(f => new KeyValuePair<string, string>(Path.GetFileName(f), File.ReadAllText(f))).ToList();
	}

	[Fact]
	public void EveryLiteralKeyTheCodeAsksForIsInTheCsv ()
	{
		var csv = Csv();
		var missing = new List<string>();
		var unfilled = new List<string>();
		// A literal key, or two picked by ?:, passed to Localization or to the game's wrappers that take a key
		var call = new Regex("(Localization\\.(Get|Format)|ShowLocalized|AddLocalized|\\bError|FormatObjective)\\s*\\(\\s*" +
			"(?:\"([^\"]*)\"|[^;\"]*\\?\\s*\"([^\"]*)\"\\s*:\\s*\"([^\"]*)\")\\s*([,)])");
		// Keys held in a variable first: the skills' error texts and the chat's join lines
		var held = new Regex("(mError|string label)\\s*=([^;]*);|^\\s*(?:if \\(.*\\) )?return \"([^\"]*)\";", RegexOptions.Multiline);

		foreach (var file in Sources())
		{
			foreach (Match m in call.Matches(file.Value))
			{
				foreach (int g in new[] { 3, 4, 5 })
				{
					string key = m.Groups[g].Value;
					if (!m.Groups[g].Success) continue;
					if (!csv.ContainsKey(key)) missing.Add(file.Key + ": " + key);
					// A Format given arguments fills {0}
					else if (m.Groups[2].Value == "Format" && m.Groups[6].Value == "," && !csv[key].Contains("{0}")) unfilled.Add(key);
				}
			}

			foreach (Match m in held.Matches(file.Value))
			{
				if (m.Groups[3].Success && !file.Key.Contains("Skill")) continue;
				string text = m.Groups[3].Success ? "=\"" + m.Groups[3].Value + "\"" : "=" + m.Groups[2].Value;
				// The texts assigned or picked by ?:, not the arguments of the condition
				foreach (Match lit in Regex.Matches(text, "[=?:]\\s*\"([^\"]*)\""))
					if (!csv.ContainsKey(lit.Groups[1].Value)) missing.Add(file.Key + ": " + lit.Groups[1].Value);
			}
		}
		Assert.Empty(missing);
		Assert.Empty(unfilled);
	}

	[Fact]
	public void EveryKeyBuiltFromConfigAndTheCodeIsInTheCsv ()
	{
		var csv = Csv();
		var keys = new List<string>();
		DataNode config = DataNode.Read(File.ReadAllBytes(Path.Combine(Root(), "src", "Resources", "Config", "Config.txt")));

		// Config: factions, ships, talents, town-board quests, name parts, "say" counts and tips
		DataNode factions = config.GetChild("Factions");
		for (int i = 0; i < factions.children.size; ++i) keys.AddRange(new[] { "Fac" + i, factions.children[i].name, factions.children[i].name + " Info" });
		foreach (DataNode ship in config.GetChild("Ships").children) keys.Add(ship.name);
		foreach (DataNode talent in config.GetChild("Talents").children) keys.AddRange(new[] { talent.name + " Talent", talent.name + " Talent Info" });
		foreach (DataNode quest in config.GetChild("Quests").children) keys.AddRange(new[] { quest.name, quest.name + " Info" });
		foreach (string part in new[] { "Wood", "Cloth", "Metal", "Person" })
			for (int i = 0; i < config.GetChild<int>(part + " Types"); ++i) keys.Add(part + i);
		var says = new Dictionary<string, string> { { "hailSay", "Hail" }, { "attackSay", "Attack" }, { "lowHealthSay", "LowHealth" },
			{ "healedSay", "Healed" }, { "helpWaterSay", "HelpWater" }, { "deathSay", "Die" }, { "productionSay", "TradeProd" },
			{ "demandSay", "TradeNeed" }, { "drunkSay", "Drunk" }, { "tipCount", "ProTip" } };
		foreach (var say in says)
			for (int i = 0; i < config.GetChild<int>(say.Key); ++i) keys.Add(say.Value + i);

		// The code: "Prefix" + Range(n) texts, the tips it shows by number, names of its classes and enums
		foreach (var file in Sources())
		{
			foreach (Match m in Regex.Matches(file.Value, "\"([^\"]+)\"\\s*\\+\\s*\\(?(\\d+\\s*\\+\\s*)?[\\w.]*Range\\((?:0,\\s*)?(\\d+)\\)"))
				for (int i = 0; i < int.Parse(m.Groups[3].Value); ++i)
					keys.Add(m.Groups[1].Value + (i + (m.Groups[2].Success ? int.Parse(m.Groups[2].Value.TrimEnd(' ', '+')) : 0)));
			foreach (Match m in Regex.Matches(file.Value, "UIProTip\\.Show\\((\\d+)")) keys.Add("ProTip" + m.Groups[1].Value);
		}
		keys.Add("ProTip" + ProTip.Type.Trader);
		keys.Add("ProTip" + ProTips.Quest);

		foreach (Type t in typeof(GameSkill).Assembly.GetTypes().Where(t => !t.IsAbstract))
		{
			System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			if (t.IsSubclassOf(typeof(Quest))) keys.Add(t.Name);
			else if (t.IsSubclassOf(typeof(Buff)) && t.GetProperty("notificationText", flags).DeclaringType == typeof(Buff)) keys.Add(t.Name);
			else if (t.IsSubclassOf(typeof(GameSkill)) && t.GetProperty("skillName").DeclaringType == typeof(GameSkill)) keys.AddRange(new[] { t.Name, t.Name + " Info" });
		}
		keys.AddRange(Enum.GetNames(typeof(GameZone.RegionType)).Concat(Enum.GetNames(typeof(ZoneData.Climate))).Concat(Enum.GetNames(typeof(GameSkill.SkillType))));
		foreach (string bonus in Enum.GetNames(typeof(Quest.Bonus)).Skip(1)) keys.AddRange(new[] { bonus, bonus + " Info" });

		// Item captions: "<type> Item" over "<type><quality>" for the generated types and qualities 10 to 15
		foreach (string type in new[] { "Hull", "Sails", "Cannons", "Ammo", "Crew", "Captain", "Specialist", "Special" })
		{
			keys.Add(type + " Item");
			for (int q = 10; q <= 15; ++q) keys.Add(type + q);
		}

		Assert.Empty(keys.Where(k => !csv.ContainsKey(k)).Distinct());
		// The rumors name the good, the towns and, at the higher ranks, the profit
		for (int i = 0; i < 6; ++i)
			foreach (string hole in (i < 3) ? new[] { "%RES%", "%SOURCE%", "%TARGET%" } : new[] { "%RES%", "%SOURCE%", "%TARGET%", "%PROFIT%" })
				Assert.Contains(hole, csv["Rumor Cargo " + i]);
	}
}
