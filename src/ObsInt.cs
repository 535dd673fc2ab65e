using System;
using System.IO;
using TNet;

/// <summary>
/// Integer kept in obscured form, in memory and in saved player data, so that neither a memory
/// scanner nor a save editor finds the plain value. The stored int alone restores the value (see
/// Resource), so every instance shares the same key. Stored in a DataNode, it converts to the
/// number types like any number does (IConvertible), giving the real value.
/// </summary>

[System.Serializable]
public struct ObsInt : IBinarySerializable, IConvertible
{
	const int mKey = 0x3A5C9E17;

	/// <summary>
	/// The value as it is stored.
	/// </summary>

	public int obscured;

	public ObsInt (int value) { obscured = value ^ mKey; }

	/// <summary>
	/// The real value.
	/// </summary>

	public int revealed
	{
		get { return obscured ^ mKey; }
		set { obscured = value ^ mKey; }
	}

	static public implicit operator int (ObsInt val) { return val.revealed; }

	public void Serialize (BinaryWriter writer) { writer.Write(obscured); }
	public void Deserialize (BinaryReader reader) { obscured = reader.ReadInt32(); }

	// Conversions of the real value
	TypeCode IConvertible.GetTypeCode () { return TypeCode.Object; }
	bool IConvertible.ToBoolean (IFormatProvider p) { return revealed != 0; }
	char IConvertible.ToChar (IFormatProvider p) { return Convert.ToChar(revealed, p); }
	sbyte IConvertible.ToSByte (IFormatProvider p) { return Convert.ToSByte(revealed, p); }
	byte IConvertible.ToByte (IFormatProvider p) { return Convert.ToByte(revealed, p); }
	short IConvertible.ToInt16 (IFormatProvider p) { return Convert.ToInt16(revealed, p); }
	ushort IConvertible.ToUInt16 (IFormatProvider p) { return Convert.ToUInt16(revealed, p); }
	int IConvertible.ToInt32 (IFormatProvider p) { return revealed; }
	uint IConvertible.ToUInt32 (IFormatProvider p) { return Convert.ToUInt32(revealed, p); }
	long IConvertible.ToInt64 (IFormatProvider p) { return revealed; }
	ulong IConvertible.ToUInt64 (IFormatProvider p) { return Convert.ToUInt64(revealed, p); }
	float IConvertible.ToSingle (IFormatProvider p) { return revealed; }
	double IConvertible.ToDouble (IFormatProvider p) { return revealed; }
	decimal IConvertible.ToDecimal (IFormatProvider p) { return revealed; }
	DateTime IConvertible.ToDateTime (IFormatProvider p) { return Convert.ToDateTime(revealed, p); }
	string IConvertible.ToString (IFormatProvider p) { return revealed.ToString(p); }
	object IConvertible.ToType (Type type, IFormatProvider p) { return Convert.ChangeType(revealed, type, p); }
}
