// Stand-in for TNet's DataNode (library absent): a named value with children, its text form and its binary form.
//
// TEXT FORM (what Write(StreamWriter, tab), ToString and Write(path) write; Read(path or bytes) reads):
//   One node a line; depth = number of leading tabs; `Name` alone (no value) or `Name = value`.
//   Children follow their parent one tab deeper. Blank lines and lines starting with `//` are skipped.
//   The name is the text before the first '=' (trimmed); the value is the text after it (trimmed).
//   Values:
//     true / false                         bool
//     123, -5                              int (a long if it does not fit)
//     1.5, 2f, 1E-05f                      float (a '.' or an 'f' suffix); 1.5d is a double
//     "text"                               string, escapes \" \\ \n \t \r
//     Vector2(x, y)  Vector3(x, y, z)  Quaternion(x, y, z, w)  Color(r, g, b, a) (or Color(r, g, b), alpha 1)
//     int[](1, 2, 3)  float[](1.5, 2)  string[]("a", "b")   (TNet.List and List of int/float/string too)
//     enums                                their name, unquoted (read back as text; Get<T> parses it)
//     TypeName(base64)                     any other type (IBinarySerializable, IDataNodeSerializable, lists of
//                                          objects, byte[] ...): base64 of Serialization.WriteObject of the value;
//                                          TypeName is only a label, the bytes carry the type
//     anything else                        the raw text, as a string
//   A text with several nodes at depth 0 reads as one unnamed root node ("") holding them as children.
//
// BINARY FORM: the marker bytes 00 'D' 'N' 'B' then the node; compressed: 00 'D' 'N' 'Z' then the node gzipped.
//   Node = name (BinaryWriter string), value (Serialization.WriteObject), child count (packed int), children.
//   Read(bytes) checks for the marker (or a bare gzip stream); anything else is read as text (a UTF-8 BOM is skipped).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace TNet
{
	/// <summary>
	/// Tree of named values: configuration, save data, server options and player data.
	/// </summary>

	[Serializable]
	public class DataNode
	{
		static readonly byte[] mBinaryMarker = { 0, (byte)'D', (byte)'N', (byte)'B' };
		static readonly byte[] mCompressedMarker = { 0, (byte)'D', (byte)'N', (byte)'Z' };

		/// <summary>
		/// Name of this node.
		/// </summary>

		public string name;

		/// <summary>
		/// Value of this node (may be null).
		/// </summary>

		public object value;

		/// <summary>
		/// Child nodes.
		/// </summary>

		public List<DataNode> children = new List<DataNode>();

		public DataNode () { }
		public DataNode (string name) { this.name = name; }
		public DataNode (string name, object value) { this.name = name; this.value = value; }

		/// <summary>
		/// The value converted to T (numbers, strings, bools, enums, vectors, colours, arrays, lists); an
		/// IDataNodeSerializable type with no value is read from this node's children.
		/// </summary>

		public T Get<T> () { return Get<T>(default(T)); }

		/// <summary>
		/// The value converted to T, or 'def' when there is none or it does not convert.
		/// </summary>

		public T Get<T> (T def)
		{
			if (value is T) return (T)value;

			if (value == null)
			{
				if (children.size > 0 && typeof(IDataNodeSerializable).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract)
				{
					IDataNodeSerializable obj = (IDataNodeSerializable)Serialization.Create(typeof(T));
					obj.Deserialize(this);
					return (T)obj;
				}
				return def;
			}

			object result;
			return Serialization.TryConvert(value, typeof(T), out result) ? (T)result : def;
		}

		/// <summary>
		/// Child with this name; a name with '/' that no child has walks the hierarchy.
		/// </summary>

		public DataNode GetChild (string name) { return GetChild(name, false); }

		/// <summary>
		/// Child with this name (or '/' path), created when missing if 'create' is set.
		/// </summary>

		public DataNode GetChild (string name, bool create)
		{
			for (int i = 0; i < children.size; ++i) if (children.buffer[i].name == name) return children.buffer[i];
			if (name != null && name.IndexOf('/') != -1) return create ? SetHierarchyNode(name) : GetHierarchy(name);
			return create ? AddChild(name) : null;
		}

		/// <summary>
		/// Value of the child with this name (or path) converted to T; default(T) when missing.
		/// </summary>

		public T GetChild<T> (string name)
		{
			DataNode node = GetChild(name);
			return (node != null) ? node.Get<T>() : default(T);
		}

		/// <summary>
		/// Value of the child with this name (or path) converted to T; 'def' when missing.
		/// </summary>

		public T GetChild<T> (string name, T def)
		{
			DataNode node = GetChild(name);
			return (node != null) ? node.Get<T>(def) : def;
		}

		/// <summary>
		/// Set the value of the child with this name (or path), creating it if needed.
		/// </summary>

		public DataNode SetChild (string name, object val)
		{
			DataNode node = GetChild(name, true);
			node.value = val;
			return node;
		}

		/// <summary>
		/// Add a new child (even if one with this name exists).
		/// </summary>

		public DataNode AddChild (string name) { return AddChild(name, null); }

		public DataNode AddChild (string name, object val)
		{
			DataNode node = new DataNode(name, val);
			children.Add(node);
			return node;
		}

		/// <summary>
		/// Add the child only if there is no child with this name yet.
		/// </summary>

		public DataNode AddMissingChild (string name, object val)
		{
			DataNode node = GetChild(name);
			return node ?? AddChild(name, val);
		}

		/// <summary>
		/// Remove the child with this name (or path).
		/// </summary>

		public bool RemoveChild (string name)
		{
			for (int i = 0; i < children.size; ++i)
			{
				if (children.buffer[i].name == name)
				{
					children.RemoveAt(i);
					return true;
				}
			}

			int slash = (name != null) ? name.LastIndexOf('/') : -1;
			if (slash == -1) return false;
			DataNode parent = GetHierarchy(name.Substring(0, slash));
			return parent != null && parent.RemoveChild(name.Substring(slash + 1));
		}

		/// <summary>
		/// Node at the '/' separated path, or null.
		/// </summary>

		public DataNode GetHierarchy (string path)
		{
			DataNode node = this;
			string[] parts = path.Replace('\\', '/').Split('/');

			for (int i = 0; i < parts.Length && node != null; ++i)
			{
				if (parts[i].Length == 0) continue;
				DataNode next = null;
				for (int b = 0; b < node.children.size; ++b) if (node.children.buffer[b].name == parts[i]) { next = node.children.buffer[b]; break; }
				node = next;
			}
			return node;
		}

		/// <summary>
		/// Set the value at the '/' separated path, creating the nodes on the way; a null value removes the node.
		/// </summary>

		public DataNode SetHierarchy (string path, object val)
		{
			if (val == null)
			{
				RemoveChild(path.Replace('\\', '/'));
				return null;
			}
			DataNode node = SetHierarchyNode(path);
			node.value = val;
			return node;
		}

		DataNode SetHierarchyNode (string path)
		{
			DataNode node = this;
			string[] parts = path.Replace('\\', '/').Split('/');

			for (int i = 0; i < parts.Length; ++i)
			{
				if (parts[i].Length == 0) continue;
				DataNode next = null;
				for (int b = 0; b < node.children.size; ++b) if (node.children.buffer[b].name == parts[i]) { next = node.children.buffer[b]; break; }
				node = next ?? node.AddChild(parts[i]);
			}
			return node;
		}

		/// <summary>
		/// Turn a text value into the typed value its text form describes (and to 'type' if given).
		/// </summary>

		public bool ResolveValue (Type type = null)
		{
			string s = value as string;
			if (s != null) value = ParseValue(s);
			if (type == null || value == null) return true;
			object result;
			if (!Serialization.TryConvert(value, type, out result)) return false;
			value = result;
			return true;
		}

		/// <summary>
		/// Deep copy (values that are objects are copied through their binary form).
		/// </summary>

		public DataNode Clone ()
		{
			DataNode copy = new DataNode(name, CloneValue(value));
			for (int i = 0; i < children.size; ++i) copy.children.Add(children.buffer[i].Clone());
			return copy;
		}

		static object CloneValue (object val)
		{
			if (val == null || val is string || val.GetType().IsValueType) return val;
			if (val is DataNode) return ((DataNode)val).Clone();
			if (val is Array && val.GetType().GetElementType().IsPrimitive) return ((Array)val).Clone();

			try { return Serialization.FromBytes(Serialization.ToBytes(val)); }
			catch (Exception) { return val; }
		}

		/// <summary>
		/// Merge the other node into this one: missing children are added (copied), existing ones are merged; values
		/// are replaced when 'replaceExisting' is set (or this node has none). Returns whether anything changed.
		/// </summary>

		public bool Merge (DataNode other, bool replaceExisting = true)
		{
			if (other == null) return false;
			bool changed = false;

			if (other.value != null && (replaceExisting || value == null) && !Equals(value, other.value))
			{
				value = CloneValue(other.value);
				changed = true;
			}

			for (int i = 0; i < other.children.size; ++i)
			{
				DataNode oc = other.children.buffer[i];
				DataNode mine = null;
				for (int b = 0; b < children.size; ++b) if (children.buffer[b].name == oc.name) { mine = children.buffer[b]; break; }

				if (mine == null)
				{
					children.Add(oc.Clone());
					changed = true;
				}
				else if (mine.Merge(oc, replaceExisting)) changed = true;
			}
			return changed;
		}

		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder();
			WriteText(sb, 0);
			return sb.ToString();
		}

		#region Text form

		void WriteText (StringBuilder sb, int tab)
		{
			sb.Append('\t', tab);
			sb.Append(name);
			if (value != null) { sb.Append(" = "); sb.Append(FormatValue(value)); }
			sb.Append('\n');
			for (int i = 0; i < children.size; ++i) children.buffer[i].WriteText(sb, tab + 1);
		}

		/// <summary>
		/// Write this node and its children in the text form, this node at the given depth.
		/// </summary>

		public void Write (StreamWriter writer, int tab = 0)
		{
			StringBuilder sb = new StringBuilder();
			WriteText(sb, tab);
			writer.Write(sb.ToString());
			writer.Flush();
		}

		static string FormatFloat (float f)
		{
			string s = f.ToString("R", CultureInfo.InvariantCulture);
			if (s.IndexOf('E') != -1 || float.IsNaN(f) || float.IsInfinity(f)) return s + "f";
			return (s.IndexOf('.') == -1) ? s + ".0" : s;
		}

		static string Quote (string s)
		{
			StringBuilder sb = new StringBuilder(s.Length + 2);
			sb.Append('"');

			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\t': sb.Append("\\t"); break;
					case '\r': sb.Append("\\r"); break;
					default: sb.Append(c); break;
				}
			}
			sb.Append('"');
			return sb.ToString();
		}

		static string FloatList (params float[] v)
		{
			string[] parts = new string[v.Length];
			for (int i = 0; i < v.Length; ++i) parts[i] = v[i].ToString("R", CultureInfo.InvariantCulture);
			return "(" + string.Join(", ", parts) + ")";
		}

		/// <summary>
		/// Text form of a value (see the top of this file).
		/// </summary>

		static public string FormatValue (object v)
		{
			Type type = v.GetType();
			if (type.IsEnum) return v.ToString();

			switch (v)
			{
				case bool b: return b ? "true" : "false";
				case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
					return Convert.ToString(v, CultureInfo.InvariantCulture);
				case float f: return FormatFloat(f);
				case double d: return d.ToString("R", CultureInfo.InvariantCulture) + "d";
				case string s: return Quote(s);
				case Vector2 a: return "Vector2" + FloatList(a.x, a.y);
				case Vector3 a: return "Vector3" + FloatList(a.x, a.y, a.z);
				case Quaternion a: return "Quaternion" + FloatList(a.x, a.y, a.z, a.w);
				case Color a: return "Color" + FloatList(a.r, a.g, a.b, a.a);
			}

			// Arrays and lists of int, float and string
			Type et = type.IsArray ? type.GetElementType() : (type.IsGenericType && v is IList) ? type.GetGenericArguments()[0] : null;

			if (et == typeof(int) || et == typeof(float) || et == typeof(string))
			{
				System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();

				foreach (object o in (IEnumerable)v)
				{
					if (et == typeof(int)) parts.Add(((int)o).ToString(CultureInfo.InvariantCulture));
					else if (et == typeof(float)) parts.Add(((float)o).ToString("R", CultureInfo.InvariantCulture));
					else parts.Add(o == null ? "\"\"" : Quote((string)o));
				}
				string prefix = (et == typeof(int)) ? "int[]" : (et == typeof(float)) ? "float[]" : "string[]";
				return prefix + "(" + string.Join(", ", parts) + ")";
			}
			return TypeLabel(type) + "(" + Convert.ToBase64String(Serialization.ToBytes(v)) + ")";
		}

		static string TypeLabel (Type type)
		{
			if (type.IsArray) return TypeLabel(type.GetElementType()) + "[]";
			string n = type.Name;
			if (!type.IsGenericType) return n;
			n = n.Substring(0, n.IndexOf('`'));
			Type[] args = type.GetGenericArguments();
			string[] names = new string[args.Length];
			for (int i = 0; i < args.Length; ++i) names[i] = TypeLabel(args[i]);
			return n + "<" + string.Join(",", names) + ">";
		}

		/// <summary>
		/// Typed value of a text value (see the top of this file); text that is nothing else stays a string.
		/// </summary>

		static public object ParseValue (string text)
		{
			string s = text.Trim();
			if (s.Length == 0) return text;
			if (s == "true") return true;
			if (s == "false") return false;

			char c0 = s[0];

			if (char.IsDigit(c0) || c0 == '-' || c0 == '+' || c0 == '.')
			{
				int i;
				long l;
				if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
				if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;

				char last = s[s.Length - 1];
				string num = (last == 'f' || last == 'F' || last == 'd' || last == 'D') ? s.Substring(0, s.Length - 1) : s;

				if (num.Length != s.Length || s.IndexOf('.') != -1)
				{
					if (last == 'd' || last == 'D')
					{
						double d;
						if (double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
					}
					else
					{
						float f;
						if (float.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
					}
				}
				return text;
			}

			if (c0 == '"' && s.Length > 1 && s[s.Length - 1] == '"')
			{
				string inner;
				if (Unquote(s, 0, out inner) == s.Length) return inner;
				return text;
			}

			int open = s.IndexOf('(');
			if (open < 1 || s[s.Length - 1] != ')') return text;
			string head = s.Substring(0, open).Trim();
			string body = s.Substring(open + 1, s.Length - open - 2);

			try
			{
				switch (head)
				{
					case "Vector2": { float[] f = Floats(body); if (f.Length == 2) return new Vector2(f[0], f[1]); return text; }
					case "Vector3": { float[] f = Floats(body); if (f.Length == 3) return new Vector3(f[0], f[1], f[2]); return text; }
					case "Quaternion": { float[] f = Floats(body); if (f.Length == 4) return new Quaternion(f[0], f[1], f[2], f[3]); return text; }
					case "Color":
					{
						float[] f = Floats(body);
						if (f.Length == 4) return new Color(f[0], f[1], f[2], f[3]);
						if (f.Length == 3) return new Color(f[0], f[1], f[2], 1f);
						return text;
					}
					case "int[]":
					{
						string[] parts = SplitList(body);
						int[] arr = new int[parts.Length];
						for (int i = 0; i < parts.Length; ++i) arr[i] = int.Parse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture);
						return arr;
					}
					case "float[]": return Floats(body);
					case "string[]":
					{
						System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
						int pos = 0;

						while (pos < body.Length)
						{
							if (char.IsWhiteSpace(body[pos]) || body[pos] == ',') { ++pos; continue; }
							string item;
							int end = Unquote(body, pos, out item);
							if (end < 0) return text;
							list.Add(item);
							pos = end;
						}
						return list.ToArray();
					}
				}

				// TypeName(base64)
				foreach (char ch in head) if (char.IsWhiteSpace(ch) || ch == '"' || ch == '=') return text;
				return Serialization.FromBytes(Convert.FromBase64String(body.Trim()));
			}
			catch (Exception) { return text; }
		}

		static string[] SplitList (string body)
		{
			body = body.Trim();
			if (body.Length == 0) return new string[0];
			string[] parts = body.Split(',');
			for (int i = 0; i < parts.Length; ++i) parts[i] = parts[i].Trim();
			return parts;
		}

		static float[] Floats (string body)
		{
			string[] parts = SplitList(body);
			float[] f = new float[parts.Length];

			for (int i = 0; i < parts.Length; ++i)
			{
				string p = parts[i];
				if (p.EndsWith("f") || p.EndsWith("F")) p = p.Substring(0, p.Length - 1);
				f[i] = float.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			return f;
		}

		/// <summary>
		/// Read the quoted string starting at 'start'; returns the index after the closing quote, or -1.
		/// </summary>

		static int Unquote (string s, int start, out string result)
		{
			result = null;
			if (start >= s.Length || s[start] != '"') return -1;
			StringBuilder sb = new StringBuilder();

			for (int i = start + 1; i < s.Length; ++i)
			{
				char c = s[i];

				if (c == '"')
				{
					result = sb.ToString();
					return i + 1;
				}

				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					if (n == 'n') sb.Append('\n');
					else if (n == 't') sb.Append('\t');
					else if (n == 'r') sb.Append('\r');
					else sb.Append(n);
				}
				else sb.Append(c);
			}
			return -1;
		}

		static DataNode ReadText (string text)
		{
			DataNode root = new DataNode("");
			System.Collections.Generic.List<DataNode> stack = new System.Collections.Generic.List<DataNode>();
			stack.Add(root);
			string[] lines = text.Split('\n');

			for (int i = 0; i < lines.Length; ++i)
			{
				string line = lines[i].TrimEnd('\r');
				int depth = 0;
				while (depth < line.Length && line[depth] == '\t') ++depth;
				string content = line.Substring(depth).Trim();
				if (content.Length == 0 || content.StartsWith("//")) continue;

				DataNode node = new DataNode();
				int eq = content.IndexOf('=');

				if (eq == -1) node.name = content;
				else
				{
					node.name = content.Substring(0, eq).Trim();
					node.value = ParseValue(content.Substring(eq + 1).Trim());
				}

				// A line deeper than one below its parent still belongs to the last node
				if (depth > stack.Count - 1) depth = stack.Count - 1;
				stack.RemoveRange(depth + 1, stack.Count - depth - 1);
				stack[depth].children.Add(node);
				stack.Add(node);
			}

			if (root.children.size == 0) return null;
			return (root.children.size == 1) ? root.children[0] : root;
		}

		#endregion
		#region Binary form

		/// <summary>
		/// Write the node (no marker): name, value, children.
		/// </summary>

		internal void WriteBody (BinaryWriter bw)
		{
			bw.Write(name ?? "");
			bw.WriteObject(value);
			bw.WriteInt(children.size);
			for (int i = 0; i < children.size; ++i) children.buffer[i].WriteBody(bw);
		}

		/// <summary>
		/// Read a node written by WriteBody.
		/// </summary>

		static internal DataNode ReadBody (BinaryReader reader)
		{
			DataNode node = new DataNode(reader.ReadString());
			node.value = reader.ReadObject();
			int count = reader.ReadInt();
			for (int i = 0; i < count; ++i) node.children.Add(ReadBody(reader));
			return node;
		}

		/// <summary>
		/// Write the binary form (marker, then the node), gzipped if 'compressed' is set.
		/// </summary>

		public void Write (BinaryWriter writer, bool compressed = false)
		{
			if (!compressed)
			{
				writer.Write(mBinaryMarker);
				WriteBody(writer);
			}
			else
			{
				MemoryStream ms = new MemoryStream();
				using (GZipStream zip = new GZipStream(ms, CompressionLevel.Optimal, true))
				{
					BinaryWriter bw = new BinaryWriter(zip);
					WriteBody(bw);
					bw.Flush();
				}
				writer.Write(mCompressedMarker);
				writer.Write(ms.ToArray());
			}
			writer.Flush();
		}

		/// <summary>
		/// Write to a file in the text form, or the binary form; the folder is created if needed.
		/// </summary>

		public void Write (string path, bool binary = false)
		{
			MemoryStream ms = new MemoryStream();

			if (binary)
			{
				BinaryWriter bw = new BinaryWriter(ms);
				Write(bw, false);
			}
			else
			{
				StreamWriter sw = new StreamWriter(ms, new UTF8Encoding(false));
				Write(sw, 0);
			}
			Tools.WriteFile(path, ms.ToArray(), false, false);
		}

		/// <summary>
		/// Read a file written in the text or binary form (absolute, or found through Tools.FindFile); null if none.
		/// </summary>

		static public DataNode Read (string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			string found = File.Exists(path) ? path : Tools.FindFile(path, false);
			if (string.IsNullOrEmpty(found)) return null;
			return Read(File.ReadAllBytes(found));
		}

		static bool StartsWith (byte[] bytes, byte[] marker)
		{
			if (bytes.Length < marker.Length) return false;
			for (int i = 0; i < marker.Length; ++i) if (bytes[i] != marker[i]) return false;
			return true;
		}

		/// <summary>
		/// Read a node from bytes: binary (marker 00 'D' 'N' 'B'), compressed (00 'D' 'N' 'Z', or a bare gzip
		/// stream) or text. Null when there is nothing to read.
		/// </summary>

		static public DataNode Read (byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0) return null;

			try
			{
				if (StartsWith(bytes, mBinaryMarker))
					return ReadBody(new BinaryReader(new MemoryStream(bytes, 4, bytes.Length - 4)));

				if (StartsWith(bytes, mCompressedMarker))
				{
					using (GZipStream zip = new GZipStream(new MemoryStream(bytes, 4, bytes.Length - 4), CompressionMode.Decompress))
						return ReadBody(new BinaryReader(zip));
				}

				if (bytes.Length > 2 && bytes[0] == 0x1F && bytes[1] == 0x8B)
				{
					MemoryStream ms = new MemoryStream();
					using (GZipStream zip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress)) zip.CopyTo(ms);
					return Read(ms.ToArray());
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("DataNode: unable to read the binary data: " + ex.Message);
				return null;
			}

			string text = new UTF8Encoding(false).GetString(bytes);
			if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
			return ReadText(text);
		}

		#endregion
	}
}
