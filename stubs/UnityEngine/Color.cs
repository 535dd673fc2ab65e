// Stand-in for UnityEngine's Color, Color32 and Gradient (engine absent): colour values and their math.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// RGBA colour with float components (0..1).
	/// </summary>

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color (float r, float g, float b) { this.r = r; this.g = g; this.b = b; this.a = 1f; }

		static public Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		static public Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		static public Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		static public Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		static public Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		static public Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		static public Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		static public Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		/// <summary>
		/// Linear interpolation, t clamped to 0..1.
		/// </summary>

		static public Color Lerp (Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		static public Color operator * (Color a, float f) { return new Color(a.r * f, a.g * f, a.b * f, a.a * f); }
		static public bool operator == (Color a, Color b) { return (Vector4)a == (Vector4)b; }
		static public bool operator != (Color a, Color b) { return !(a == b); }
		static public implicit operator Vector4 (Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		static public implicit operator Color (Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		public override bool Equals (object other)
		{
			if (!(other is Color)) return false;
			Color c = (Color)other;
			return r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
		}

		public override int GetHashCode () { return ((Vector4)this).GetHashCode(); }

		public override string ToString ()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	/// <summary>
	/// RGBA colour with byte components (0..255).
	/// </summary>

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32 (byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		static public implicit operator Color32 (Color c)
		{
			return new Color32((byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f), (byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f),
				(byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f), (byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * 255f));
		}

		static public implicit operator Color (Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

		public override string ToString () { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
	}

	/// <summary>
	/// Colour ramp; only held as a setting (its colours are never read).
	/// </summary>

	[Serializable]
	public class Gradient
	{
	}
}
