using System.IO;
using TNet;

/// <summary>
/// One entry of a unit's synced buff list: the buff's class name, its strength and when it runs
/// out, as server time in milliseconds (-1: never; 0: removed).
/// </summary>

public class BuffEntry : IBinarySerializable
{
	public string buffName;
	public float strength;
	public long expiration;

	/// <summary>
	/// Field order must match Deserialize.
	/// </summary>
	public void Serialize (BinaryWriter writer) { writer.Write(buffName); writer.Write(strength); writer.Write(expiration); }
	public void Deserialize (BinaryReader reader) { buffName = reader.ReadString(); strength = reader.ReadSingle(); expiration = reader.ReadInt64(); }
}
