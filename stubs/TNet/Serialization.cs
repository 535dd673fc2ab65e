// Stand-in for TNet's Serialization (library absent): packed ints, typed binary objects and value conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace TNet
{
	/// <summary>
	/// A class that writes and reads itself in binary.
	/// </summary>

	public interface IBinarySerializable
	{
		void Serialize (BinaryWriter writer);
		void Deserialize (BinaryReader reader);
	}

	/// <summary>
	/// A class that writes and reads itself as a DataNode tree.
	/// </summary>

	public interface IDataNodeSerializable
	{
		void Serialize (DataNode node);
		void Deserialize (DataNode node);
	}

	/// <summary>
	/// Binary writing and reading of the values the game stores and sends. WriteObject writes one tag byte, then the
	/// value; types that are not built in carry their type name (resolved back through UnityTools.GetType).
	/// Classes that are neither IBinarySerializable nor IDataNodeSerializable are written field by field.
	/// </summary>

	static public class Serialization
	{
		enum Tag : byte
		{
			Null, Bool, Byte, SByte, Short, UShort, Int, UInt, Long, ULong, Float, Double, String, Char,
			Vector2, Vector3, Vector4, Quaternion, Color, Color32, DataNode, Enum, Array, List, Binary, NodeObject, Fields, Bytes,
		}

		static Dictionary<Type, FieldInfo[]> mFields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>
		/// Write an int in the packed (7 bits per byte) form.
		/// </summary>

		static public void WriteInt (this BinaryWriter bw, int val) { bw.Write7BitEncodedInt(val); }

		/// <summary>
		/// Read an int written by WriteInt.
		/// </summary>

		static public int ReadInt (this BinaryReader reader) { return reader.Read7BitEncodedInt(); }

		/// <summary>
		/// Resolve a type name through the game's hook (UnityTools.GetType), else UnityTools.GetTypeEx.
		/// </summary>

		static public Type NameToType (string name)
		{
			Type t = (UnityTools.GetType != null) ? UnityTools.GetType(name) : null;
			return t ?? UnityTools.GetTypeEx(name);
		}

		static void WriteType (BinaryWriter bw, Type type)
		{
			if (type.IsArray)
			{
				bw.Write((byte)1);
				WriteType(bw, type.GetElementType());
			}
			else if (type.IsGenericType)
			{
				Type[] args = type.GetGenericArguments();
				bw.Write((byte)2);
				bw.Write(type.GetGenericTypeDefinition().FullName);
				bw.WriteInt(args.Length);
				for (int i = 0; i < args.Length; ++i) WriteType(bw, args[i]);
			}
			else
			{
				bw.Write((byte)0);
				bw.Write(type.FullName);
			}
		}

		static Type ReadType (BinaryReader reader)
		{
			byte kind = reader.ReadByte();
			if (kind == 1) return ReadType(reader).MakeArrayType();
			string name = reader.ReadString();
			Type type = NameToType(name);

			if (kind == 2)
			{
				Type[] args = new Type[reader.ReadInt()];
				for (int i = 0; i < args.Length; ++i) args[i] = ReadType(reader);
				if (type != null) type = type.MakeGenericType(args);
			}
			if (type == null) throw new Exception("Unable to resolve type '" + name + "'");
			return type;
		}

		/// <summary>
		/// Write any value the game stores or sends, with its type.
		/// </summary>

		static public void WriteObject (this BinaryWriter bw, object obj) { Write(bw, obj, 0); }

		static void Write (BinaryWriter bw, object obj, int depth)
		{
			if (depth > 64) throw new Exception("Serialization: the object graph is too deep (a cycle?)");

			if (obj == null || obj is UnityEngine.Object || obj is Delegate) { bw.Write((byte)Tag.Null); return; }

			Type type = obj.GetType();

			if (type.IsEnum)
			{
				bw.Write((byte)Tag.Enum);
				WriteType(bw, type);
				bw.Write(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
				return;
			}

			switch (obj)
			{
				case bool v: bw.Write((byte)Tag.Bool); bw.Write(v); return;
				case byte v: bw.Write((byte)Tag.Byte); bw.Write(v); return;
				case sbyte v: bw.Write((byte)Tag.SByte); bw.Write(v); return;
				case short v: bw.Write((byte)Tag.Short); bw.Write(v); return;
				case ushort v: bw.Write((byte)Tag.UShort); bw.Write(v); return;
				case int v: bw.Write((byte)Tag.Int); bw.Write(v); return;
				case uint v: bw.Write((byte)Tag.UInt); bw.Write(v); return;
				case long v: bw.Write((byte)Tag.Long); bw.Write(v); return;
				case ulong v: bw.Write((byte)Tag.ULong); bw.Write(v); return;
				case float v: bw.Write((byte)Tag.Float); bw.Write(v); return;
				case double v: bw.Write((byte)Tag.Double); bw.Write(v); return;
				case string v: bw.Write((byte)Tag.String); bw.Write(v); return;
				case char v: bw.Write((byte)Tag.Char); bw.Write(v); return;
				case Vector2 v: bw.Write((byte)Tag.Vector2); bw.Write(v.x); bw.Write(v.y); return;
				case Vector3 v: bw.Write((byte)Tag.Vector3); bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); return;
				case Vector4 v: bw.Write((byte)Tag.Vector4); bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); bw.Write(v.w); return;
				case Quaternion v: bw.Write((byte)Tag.Quaternion); bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); bw.Write(v.w); return;
				case Color v: bw.Write((byte)Tag.Color); bw.Write(v.r); bw.Write(v.g); bw.Write(v.b); bw.Write(v.a); return;
				case Color32 v: bw.Write((byte)Tag.Color32); bw.Write(v.r); bw.Write(v.g); bw.Write(v.b); bw.Write(v.a); return;
				case DataNode v: bw.Write((byte)Tag.DataNode); v.WriteBody(bw); return;
				case byte[] v: bw.Write((byte)Tag.Bytes); bw.WriteInt(v.Length); bw.Write(v); return;
				case IBinarySerializable v: bw.Write((byte)Tag.Binary); WriteType(bw, type); v.Serialize(bw); return;
				case IDataNodeSerializable v:
				{
					DataNode node = new DataNode(type.Name);
					v.Serialize(node);
					bw.Write((byte)Tag.NodeObject);
					WriteType(bw, type);
					node.WriteBody(bw);
					return;
				}
			}

			if (type.IsArray)
			{
				Array arr = (Array)obj;
				bw.Write((byte)Tag.Array);
				WriteType(bw, type.GetElementType());
				bw.WriteInt(arr.Length);
				foreach (object o in arr) Write(bw, o, depth + 1);
				return;
			}

			if (obj is IList && type.IsGenericType)
			{
				IList list = (IList)obj;
				bw.Write((byte)Tag.List);
				WriteType(bw, type);
				bw.WriteInt(list.Count);
				foreach (object o in list) Write(bw, o, depth + 1);
				return;
			}

			// Anything else: its fields by name
			FieldInfo[] fields = GetFields(type);
			bw.Write((byte)Tag.Fields);
			WriteType(bw, type);
			bw.WriteInt(fields.Length);

			for (int i = 0; i < fields.Length; ++i)
			{
				bw.Write(fields[i].Name);
				Write(bw, fields[i].GetValue(obj), depth + 1);
			}
		}

		/// <summary>
		/// Instance fields (public or not, up the class chain) that are not [NonSerialized] and hold no delegate.
		/// </summary>

		static FieldInfo[] GetFields (Type type)
		{
			FieldInfo[] list;
			if (mFields.TryGetValue(type, out list)) return list;
			System.Collections.Generic.List<FieldInfo> found = new System.Collections.Generic.List<FieldInfo>();

			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					found.Add(f);
				}
			}
			list = found.ToArray();
			mFields[type] = list;
			return list;
		}

		/// <summary>
		/// Create an instance of the type (running its field initializers and parameterless constructor if any).
		/// </summary>

		static internal object Create (Type type)
		{
			if (type.IsValueType) return Activator.CreateInstance(type);
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		/// <summary>
		/// Read a value written by WriteObject.
		/// </summary>

		static public object ReadObject (this BinaryReader reader)
		{
			Tag tag = (Tag)reader.ReadByte();

			switch (tag)
			{
				case Tag.Null: return null;
				case Tag.Bool: return reader.ReadBoolean();
				case Tag.Byte: return reader.ReadByte();
				case Tag.SByte: return reader.ReadSByte();
				case Tag.Short: return reader.ReadInt16();
				case Tag.UShort: return reader.ReadUInt16();
				case Tag.Int: return reader.ReadInt32();
				case Tag.UInt: return reader.ReadUInt32();
				case Tag.Long: return reader.ReadInt64();
				case Tag.ULong: return reader.ReadUInt64();
				case Tag.Float: return reader.ReadSingle();
				case Tag.Double: return reader.ReadDouble();
				case Tag.String: return reader.ReadString();
				case Tag.Char: return reader.ReadChar();
				case Tag.Vector2: return new Vector2(reader.ReadSingle(), reader.ReadSingle());
				case Tag.Vector3: return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case Tag.Vector4: return new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case Tag.Quaternion: return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case Tag.Color: return new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case Tag.Color32: return new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
				case Tag.DataNode: return DataNode.ReadBody(reader);
				case Tag.Bytes: return reader.ReadBytes(reader.ReadInt());
				case Tag.Enum: { Type t = ReadType(reader); return Enum.ToObject(t, reader.ReadInt64()); }
				case Tag.Binary:
				{
					IBinarySerializable obj = (IBinarySerializable)Create(ReadType(reader));
					obj.Deserialize(reader);
					return obj;
				}
				case Tag.NodeObject:
				{
					IDataNodeSerializable obj = (IDataNodeSerializable)Create(ReadType(reader));
					obj.Deserialize(DataNode.ReadBody(reader));
					return obj;
				}
				case Tag.Array:
				{
					Type et = ReadType(reader);
					Array arr = Array.CreateInstance(et, reader.ReadInt());
					for (int i = 0; i < arr.Length; ++i) arr.SetValue(ConvertValue(reader.ReadObject(), et), i);
					return arr;
				}
				case Tag.List:
				{
					Type lt = ReadType(reader);
					Type et = lt.GetGenericArguments()[0];
					IList list = (IList)Activator.CreateInstance(lt);
					int count = reader.ReadInt();
					for (int i = 0; i < count; ++i) list.Add(ConvertValue(reader.ReadObject(), et));
					return list;
				}
				case Tag.Fields:
				{
					Type t = ReadType(reader);
					object obj = Create(t);
					FieldInfo[] fields = GetFields(t);
					int count = reader.ReadInt();

					for (int i = 0; i < count; ++i)
					{
						string name = reader.ReadString();
						object val = reader.ReadObject();
						FieldInfo f = Array.Find(fields, x => x.Name == name);
						if (f != null) f.SetValue(obj, ConvertValue(val, f.FieldType));
					}
					return obj;
				}
			}
			throw new Exception("Serialization: unknown tag " + (int)tag);
		}

		/// <summary>
		/// Read a value written by WriteObject, converted to T.
		/// </summary>

		static public T ReadObject<T> (this BinaryReader reader)
		{
			object obj = reader.ReadObject();
			return (obj is T) ? (T)obj : (T)ConvertValue(obj, typeof(T));
		}

		/// <summary>
		/// Write a value to bytes (WriteObject).
		/// </summary>

		static public byte[] ToBytes (object obj)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			bw.WriteObject(obj);
			return ms.ToArray();
		}

		/// <summary>
		/// Read a value from bytes written by ToBytes.
		/// </summary>

		static public object FromBytes (byte[] bytes) { return new BinaryReader(new MemoryStream(bytes)).ReadObject(); }

		/// <summary>
		/// Convert the value to the type, or give the type's default value.
		/// </summary>

		static public object ConvertValue (object value, Type type)
		{
			object result;
			if (TryConvert(value, type, out result)) return result;
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		/// <summary>
		/// Convert between numbers, strings (invariant culture), bools, enums (name or number), vectors and colours,
		/// arrays and lists (element by element), and DataNodes into IDataNodeSerializable objects.
		/// </summary>

		static public bool TryConvert (object value, Type type, out object result)
		{
			result = value;
			if (type == typeof(object)) return true;

			if (value == null)
			{
				result = type.IsValueType ? Activator.CreateInstance(type) : null;
				return !type.IsValueType;
			}
			if (type.IsInstanceOfType(value)) return true;

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null) return TryConvert(value, underlying, out result);

			try
			{
				if (type == typeof(string))
				{
					if (value is float) result = ((float)value).ToString("R", CultureInfo.InvariantCulture);
					else result = Convert.ToString(value, CultureInfo.InvariantCulture);
					return true;
				}

				string s = value as string;

				if (type.IsEnum)
				{
					if (s != null)
					{
						s = s.Trim();
						long num;
						if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out num)) result = Enum.ToObject(type, num);
						else result = Enum.Parse(type, s, true);
						return true;
					}
					if (value is IConvertible) { result = Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture)); return true; }
					return false;
				}

				if (type.IsPrimitive || type == typeof(decimal))
				{
					if (s != null)
					{
						s = s.Trim();
						if (type == typeof(bool))
						{
							if (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase)) { result = true; return true; }
							if (s == "0" || string.Equals(s, "false", StringComparison.OrdinalIgnoreCase)) { result = false; return true; }
							return false;
						}
						if (s.EndsWith("f") || s.EndsWith("F") || s.EndsWith("d") || s.EndsWith("D")) s = s.Substring(0, s.Length - 1);
						double d;
						if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return false;
						long l;
						if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) value = l;
						else value = d;
					}
					if (value is Enum) value = Convert.ToInt64(value, CultureInfo.InvariantCulture);

					if (value is IConvertible)
					{
						result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
						return true;
					}
					return false;
				}

				if (s != null)
				{
					// Text such as "Vector3(1, 2, 3)" or a quoted value: parse it, then convert what it gives
					object parsed = DataNode.ParseValue(s);
					if (parsed is string) return false;
					return TryConvert(parsed, type, out result);
				}

				if (type == typeof(Vector2))
				{
					if (value is Vector3) { Vector3 v = (Vector3)value; result = new Vector2(v.x, v.y); return true; }
					if (value is Vector4) { Vector4 v = (Vector4)value; result = new Vector2(v.x, v.y); return true; }
				}
				else if (type == typeof(Vector3))
				{
					if (value is Vector2) { Vector2 v = (Vector2)value; result = new Vector3(v.x, v.y, 0f); return true; }
					if (value is Vector4) { Vector4 v = (Vector4)value; result = new Vector3(v.x, v.y, v.z); return true; }
				}
				else if (type == typeof(Vector4))
				{
					if (value is Color) { result = (Vector4)(Color)value; return true; }
					if (value is Vector3) { Vector3 v = (Vector3)value; result = new Vector4(v.x, v.y, v.z, 0f); return true; }
				}
				else if (type == typeof(Color))
				{
					if (value is Color32) { result = (Color)(Color32)value; return true; }
					if (value is Vector4) { result = (Color)(Vector4)value; return true; }
					if (value is Vector3) { Vector3 v = (Vector3)value; result = new Color(v.x, v.y, v.z, 1f); return true; }
				}
				else if (type == typeof(Color32))
				{
					if (value is Color) { result = (Color32)(Color)value; return true; }
				}

				if (value is DataNode && typeof(IDataNodeSerializable).IsAssignableFrom(type))
				{
					IDataNodeSerializable obj = (IDataNodeSerializable)Create(type);
					obj.Deserialize((DataNode)value);
					result = obj;
					return true;
				}

				// Arrays and lists, element by element
				if (value is IEnumerable && !(value is DataNode))
				{
					Type et = null;
					if (type.IsArray) et = type.GetElementType();
					else if (type.IsGenericType && typeof(IList).IsAssignableFrom(type) && type.GetGenericArguments().Length == 1)
						et = type.GetGenericArguments()[0];
					if (et == null) return false;

					System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();

					foreach (object o in (IEnumerable)value)
					{
						object c;
						if (!TryConvert(o, et, out c)) return false;
						items.Add(c);
					}

					if (type.IsArray)
					{
						Array arr = Array.CreateInstance(et, items.Count);
						for (int i = 0; i < items.Count; ++i) arr.SetValue(items[i], i);
						result = arr;
					}
					else
					{
						IList list = (IList)Activator.CreateInstance(type);
						for (int i = 0; i < items.Count; ++i) list.Add(items[i]);
						result = list;
					}
					return true;
				}
			}
			catch (Exception) { }
			return false;
		}
	}
}
