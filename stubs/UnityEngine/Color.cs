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

		/// <summary>
		/// Component by index: 0 is r ... 3 is a.
		/// </summary>

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return r;
					case 1: return g;
					case 2: return b;
					case 3: return a;
				}
				throw new IndexOutOfRangeException("Invalid Color index!");
			}
			set
			{
				switch (index)
				{
					case 0: r = value; break;
					case 1: g = value; break;
					case 2: b = value; break;
					case 3: a = value; break;
					default: throw new IndexOutOfRangeException("Invalid Color index!");
				}
			}
		}

		static public Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		static public Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		static public Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		static public Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		static public Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		static public Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		static public Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		static public Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		static public Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		static public Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		static public Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		/// <summary>
		/// Perceived brightness.
		/// </summary>

		public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }

		/// <summary>
		/// Linear interpolation, t clamped to 0..1.
		/// </summary>

		static public Color Lerp (Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		static public Color operator + (Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
		static public Color operator - (Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
		static public Color operator * (Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		static public Color operator * (Color a, float f) { return new Color(a.r * f, a.g * f, a.b * f, a.a * f); }
		static public Color operator * (float f, Color a) { return new Color(a.r * f, a.g * f, a.b * f, a.a * f); }
		static public Color operator / (Color a, float f) { return new Color(a.r / f, a.g / f, a.b / f, a.a / f); }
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

		static public Color32 Lerp (Color32 a, Color32 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color32((byte)(a.r + (b.r - a.r) * t), (byte)(a.g + (b.g - a.g) * t), (byte)(a.b + (b.b - a.b) * t), (byte)(a.a + (b.a - a.a) * t));
		}

		public override string ToString () { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
	}

	/// <summary>
	/// Colour key of a gradient.
	/// </summary>

	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey (Color col, float time) { color = col; this.time = time; }
	}

	/// <summary>
	/// Alpha key of a gradient.
	/// </summary>

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey (float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	/// <summary>
	/// Colour ramp over 0..1 (white when it has no keys).
	/// </summary>

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys (GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

		/// <summary>
		/// Colour at the given time, blended linearly between keys.
		/// </summary>

		public Color Evaluate (float time)
		{
			Color c = Color.white;
			int n = (colorKeys != null) ? colorKeys.Length : 0;

			if (n > 0)
			{
				c = colorKeys[n - 1].color;
				if (time <= colorKeys[0].time) c = colorKeys[0].color;
				else for (int i = 1; i < n; ++i)
				{
					if (time <= colorKeys[i].time)
					{
						float span = colorKeys[i].time - colorKeys[i - 1].time;
						c = Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, span > 0f ? (time - colorKeys[i - 1].time) / span : 1f);
						break;
					}
				}
			}

			int m = (alphaKeys != null) ? alphaKeys.Length : 0;
			c.a = 1f;

			if (m > 0)
			{
				c.a = alphaKeys[m - 1].alpha;
				if (time <= alphaKeys[0].time) c.a = alphaKeys[0].alpha;
				else for (int i = 1; i < m; ++i)
				{
					if (time <= alphaKeys[i].time)
					{
						float span = alphaKeys[i].time - alphaKeys[i - 1].time;
						c.a = Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha, span > 0f ? (time - alphaKeys[i - 1].time) / span : 1f);
						break;
					}
				}
			}
			return c;
		}
	}
}
