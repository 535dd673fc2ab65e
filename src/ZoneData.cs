/*
 * Holds one zone's grid position, blocked flag, town counts per faction and an eight-byte distance
 * table, and derives climate, temperature, ownership and war state from them. Serialize and
 * Deserialize share one fixed field order: id, x, y, the faction bytes, the distance bytes, the
 * blocked flag, then contestedTime. UpdateChannelInfo packs a faction layout and zone settings
 * into a '|'-separated string sent as channel data. SetFromChannelInfo reads the faction
 * characters and war fields back from such a string. The latitude and temperature values read
 * GameWorld's map and neighbouring zones.
 */
using System.IO;
using System.Text;
using UnityEngine;
using TNet;

/// <summary>
/// The TNManager structures are intended to hold all relevant data instead of scattering them locally across many different scripts, making it easy to share or modify collective data in a systematic way.
/// These are the scripts that are intended to be customized for a game.
/// </summary>

[System.Serializable]
public class ZoneData : IBinarySerializable
{
	public enum Climate
	{
		Arctic			= -4,
		Boreal			= -3,
		Subarctic		= -2,
		Maritime		= -1,
		Mediterranean	=  0,
		Subtropical		=  1,
		Monsoon			=  2,
		Savanna			=  3,
		Arid			=  4,
	}

    public int id;
    public int x;
    public int y;
    public bool isBlocked;
    [System.NonSerialized]
    public int playerCount;
    public float contestedTime = 0;
    public byte[] factions = new byte[8];
    public byte[] distance = new byte[] { 255, 255, 255, 255, 255, 255, 255, 255 };

	/// <summary>
	/// Index 0 to 8 maps in order onto Arctic to Arid, which is the index minus 4; any other index
	/// falls back to Mediterranean.
	/// </summary>
	static public Climate GetClimate (int index)
	{
		switch (index)
		{
			case 0: return Climate.Arctic;
			case 1: return Climate.Boreal;
            case 2: return Climate.Subarctic;
            case 3: return Climate.Maritime;
			case 4: return Climate.Mediterranean;
			case 5: return Climate.Subtropical;
			case 6: return Climate.Monsoon;
			case 7: return Climate.Savanna;
			case 8: return Climate.Arid;
		}
		return Climate.Mediterranean;
	}

    public int challengeLevel
    {
        get
        {
			// The first distance byte stores the challenge level; 255, its initial fill value,
			// reads as 13.
			return (distance[0] == 255) ? 13 : distance[0];
        }
        set
        {
            // The cast keeps only the low eight bits, so storing 300 reads back as 44.
            distance[0] = (byte)value;
        }
    }

	public int pirateLevel { get { return challengeLevel - 2; } }

	public float relativeLatitude { get { return (float)y / (GameWorld.worldMap.size - 1); } }

	/// <summary>
	/// Latitude 0.5 gives Lerp(4, -4, 0.5) = 0, Mediterranean; latitude 0 gives 4, Arid.
	/// </summary>
	public Climate climate { get { int c = Mathf.RoundToInt(Mathf.Lerp(4f, -4f, relativeLatitude)); return (Climate)c; } }

	public float baseTemperature { get { return Mathf.Lerp(32f, -5f, relativeLatitude); } }

	public Vector2 baseTemperatureRange
	{
		get
		{
			float value = baseTemperature;
			float variance = 3f;
			// Blocked zones get a spread of ±8 instead of ±3.
			if (isBlocked) variance += 5f;
			return new Vector2(value - variance, value + variance);
		}
	}

	public Vector2 temperature
	{
		get
		{
			ZoneData zone1 = GameWorld.GetZone(x - 1, y);
			ZoneData zone2 = GameWorld.GetZone(x + 1, y);
			ZoneData zone3 = GameWorld.GetZone(x, y - 1);
			ZoneData zone4 = GameWorld.GetZone(x, y + 1);

			// Count starts at 1 for this zone's own range. For example, own range (10,16) plus one
			// neighbour's (20,26) averages to (15,21).
			int count = 1;
			Vector2 temp = baseTemperatureRange;
			
			if (zone1 != null) { temp += zone1.baseTemperatureRange; ++count; }
			if (zone2 != null) { temp += zone2.baseTemperatureRange; ++count; }
			if (zone3 != null) { temp += zone3.baseTemperatureRange; ++count; }
			if (zone4 != null) { temp += zone4.baseTemperatureRange; ++count; }

			return temp / count;
		}
	}

	public int dominantPlayerFaction
	{
		get
		{
			int max = 0;
			int val = 0;

			// Faction 0 is skipped, ties keep the lower index, and 0 is returned when no player
			// faction has towns.
			for (int i = 1; i < factions.Length; ++i)
			{
				if (factions[i] > val)
				{
					val = factions[i];
					max = i;
				}
			}
			return max;
		}
	}

	public int dominantFaction
	{
		get
		{
			int max = 0;
			int val = 0;
            
			for (int i = 0; i < factions.Length; ++i)
			{
				if (factions[i] > val)
				{
					val = factions[i];
					max = i;
				}
			}
			return max;
		}
	}

	public int playerTownCount
	{
		get
		{
			int i = 0;
			for (int f = 1; f < factions.Length; ++f)
				i += factions[f];
			return i;
		}
	}

	public int townCount
	{
		get
		{
			int i = 0;
			for (int f = 0; f < factions.Length; ++f)
				i += factions[f];
			return i;
		}
	}

	public int zoneOwner
	{
		get
		{
			// Towns of faction 0, or towns held by two player factions, give 0; otherwise the
			// result is the one player faction with towns, or 0 if there is none.
			if (factions[0] != 0) return 0;

			int localRes = 0;

			for (int i = 1, f = factions.Length; i < f; ++i)
			{
				if (factions[i] != 0)
				{
					if (localRes != 0) return 0;
					localRes = i;
				}
			}
			return localRes;
		}
	}

	public bool isAtWar
	{
		get
		{
			// Only a positive contestedTime counts; the negative values that SetFromChannelInfo
			// can store do not.
			if (contestedTime > 0f) return true;

			if (GameConfig.alwaysAtWar)
			{
				int temp = 0;

				for (int i = 0; i < factions.Length; ++i)
					if (factions[i] > 0) ++temp;

				return temp > 1;
			}
			return false;
		}
	}

	/// <summary>
	/// The write order must match Deserialize exactly.
	/// </summary>
	public void Serialize (BinaryWriter writer)
	{
		Serialization.WriteInt(writer, id);
		Serialization.WriteInt(writer, x);
		Serialization.WriteInt(writer, y);

		for (int i = 0; i < factions.Length; ++i)
			writer.Write(factions[i]);

		for (int i = 0; i < distance.Length; ++i)
			writer.Write(distance[i]);

		writer.Write(isBlocked);
		writer.Write(contestedTime);
	}

	public void Deserialize (BinaryReader reader)
	{
		id = Serialization.ReadInt(reader);
		x = Serialization.ReadInt(reader);
		y = Serialization.ReadInt(reader);

		for (int i = 0; i < factions.Length; ++i)
			factions[i] = reader.ReadByte();

		for (int i = 0; i < distance.Length; ++i)
			distance[i] = reader.ReadByte();

		isBlocked = reader.ReadBoolean();
		contestedTime = reader.ReadSingle();
	}

	/// <summary>
	/// Set the currently known faction layout.
	/// </summary>

	static internal void UpdateChannelInfo (byte[] factions, bool war, long warTime, bool isLeavingZone)
	{
		if (TNManager.isConnected)
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < factions.Length; ++i)
			{
				byte val = factions[i];

				// Each faction takes one character, so position gives the faction index: 0 to 9
				// are digits, and 10 and above are letters from 'A', so 12 becomes 'C'.
				if (val < 10)
				{
					sb.Append(val);
				}
				else
				{
					sb.Append((char)('A' + (val - 10)));
				}
			}

			sb.Append('|');
			sb.Append(war ? 1 : 0);
			sb.Append('|');
			sb.Append(warTime);
			sb.Append('|');
			sb.Append(ZoneCreator.terrainSize);
			sb.Append('|');
			sb.Append(GameZone.initialLevel);
			sb.Append('|');
			sb.Append((int)GameZone.regionType);

			string data = sb.ToString();

			TNManager.BeginSend(Packet.RequestSetChannelData).Write(data);
			TNManager.EndSend();

			GameWorld.RefreshZoneInfo(data, isLeavingZone);
		}
	}

	public void SetFromChannelInfo (string data)
	{
		string[] values = data.Split('|');
		string fenStr = values[0];

		// Characters beyond the faction array are ignored; 'C' decodes to 10 + 2 = 12.
		for (int i = 0, len = fenStr.Length; i < len; ++i)
		{
			if (i < factions.Length)
			{
				char ch = fenStr[i];

				if (ch <= '9')		factions[i] = (byte)(ch - '0');
				else factions[i] = (byte)(10 + ch - 'A');
			}
		}

		// Both values[1] and values[2] are needed, so strings without the war time leave
		// contestedTime unchanged.
		if (values.Length > 2)
		{
			int warState = 0;
			int.TryParse(values[1], out warState);

			if (warState == 0)
			{
				contestedTime = 0f;
			}
			else
			{
				long now = TNManager.serverTime;
				long warEnd = now;

				// On a failed parse TryParse sets warEnd to 0, so the remaining time clamps to 0.
				long.TryParse(values[2], out warEnd);

				// Milliseconds are turned into seconds, and an end time in the past clamps to 0.
				float timeLeft = Mathf.Max(0f, (warEnd - now) * 0.001f);
				// State 1 stores the remaining seconds as a positive value; any other nonzero
				// state stores them negated.
				contestedTime = (warState == 1) ? timeLeft : -timeLeft;
			}
		}
	}
}
