using System.IO;
using TNet;

/// <summary>
/// Simple class holding a named value.
/// This could be an amount of money, an amount of resource, anything.
/// </summary>

[System.Serializable]
public class NamedInt : IBinarySerializable
{
	public string name;
	public int value;

	public NamedInt () { }
	public NamedInt (string name, int value)
	{
		this.name = name;
		this.value = value;
	}

	/// <summary>
	/// Field order must match Deserialize; writer.Write of a null name is expected to fail.
	/// </summary>
	public void Serialize (BinaryWriter writer) { writer.Write(name); writer.Write(value); }
	public void Deserialize (BinaryReader reader) { name = reader.ReadString(); value = reader.ReadInt32(); }
}

/// <summary>
/// Named resource.
/// </summary>

[System.Serializable]
public class Resource : IBinarySerializable
{
	public string name;
	public ObsInt value;

	public Resource () { }
	public Resource (string name, int value)
	{
		this.name = name;
		this.value = new ObsInt(value);
	}

	/// <summary>
	/// The obscured form is stored as is, so reading it back restores the same ObsInt state.
	/// </summary>
	public void Serialize (BinaryWriter writer) { writer.Write(name); writer.Write(value.obscured); }
	/// <summary>
	/// Deserialize writes into the existing value, so value must already exist after the
	/// parameterless constructor.
	/// </summary>
	public void Deserialize (BinaryReader reader) { name = reader.ReadString(); value.obscured = reader.ReadInt32(); }
}
