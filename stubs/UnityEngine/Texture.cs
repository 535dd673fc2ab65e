// Stand-in for UnityEngine's Texture and Texture2D (engine absent): a real pixel array, with PNG load.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public enum TextureFormat
	{
		Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7,
		DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
	}

	/// <summary>
	/// Base of the textures.
	/// </summary>

	public class Texture : Object
	{
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

		public virtual int width { get { return 0; } set { } }
		public virtual int height { get { return 0; } set { } }
	}

	/// <summary>
	/// Image with pixels that can be read and written.
	/// </summary>

	public class Texture2D : Texture
	{
		int mWidth;
		int mHeight;
		Color[] mPixels;
		TextureFormat mFormat = TextureFormat.RGBA32;
		bool mMipmap = true;

		/// <summary>
		/// Placeholder asset: 4x4 white.
		/// </summary>

		Texture2D () : this(4, 4) { for (int i = 0; i < mPixels.Length; ++i) mPixels[i] = Color.white; }

		public Texture2D (int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D (int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

		/// <summary>
		/// The linear argument is ignored here, while in Unity it marks the texture as holding
		/// linear rather than sRGB colour data.
		/// </summary>
		public Texture2D (int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			mWidth = Math.Max(1, width);
			mHeight = Math.Max(1, height);
			mFormat = format;
			mMipmap = mipmap;
			mPixels = new Color[mWidth * mHeight];
		}

		public override int width { get { return mWidth; } set { } }
		public override int height { get { return mHeight; } set { } }

		public void SetPixel (int x, int y, Color color)
		{
			// A coordinate outside the texture is dropped in this stub, unlike Unity, where
			// SetPixel clamps or repeats it according to wrapMode.
			if (x < 0 || y < 0 || x >= mWidth || y >= mHeight) return;
			mPixels[y * mWidth + x] = color;
		}

		public void SetPixels (Color[] colors) { SetPixels(0, 0, mWidth, mHeight, colors); }

		public void SetPixels (int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; ++j)
				for (int i = 0; i < blockWidth; ++i)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		/// <summary>
		/// The body is empty in this stub because SetPixel and SetPixels already write into the
		/// pixel array, whereas Unity uploads the pending pixel changes to the GPU here.
		/// </summary>
		public void Apply () { }

		// ---------------------------------------------------------------- PNG

		static readonly byte[] mSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		/// <summary>
		/// Load a PNG (8-bit grey, grey+alpha, RGB, RGBA or palette, not interlaced); the texture takes its size.
		/// Other data leaves the texture as it was and returns false.
		/// </summary>

		public bool LoadImage (byte[] data)
		{
			try
			{
				// Unity also decodes JPG data, but this stub returns false for it and for any PNG
				// outside the 8-bit, non-interlaced kinds named above.
				if (data == null || data.Length < 8) return false;
				for (int i = 0; i < 8; ++i) if (data[i] != mSignature[i]) return false;

				int w = 0, h = 0, depth = 0, type = 0, interlace = 0;
				byte[] palette = null, alpha = null;
				MemoryStream idat = new MemoryStream();

				for (int p = 8; p + 8 <= data.Length;)
				{
					int len = ReadInt(data, p);
					string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
					int start = p + 8;

					if (kind == "IHDR")
					{
						w = ReadInt(data, start);
						h = ReadInt(data, start + 4);
						depth = data[start + 8];
						type = data[start + 9];
						interlace = data[start + 12];
					}
					else if (kind == "PLTE") { palette = new byte[len]; Array.Copy(data, start, palette, 0, len); }
					else if (kind == "tRNS") { alpha = new byte[len]; Array.Copy(data, start, alpha, 0, len); }
					else if (kind == "IDAT") idat.Write(data, start, len);
					else if (kind == "IEND") break;
					p = start + len + 4;
				}

				if (w <= 0 || h <= 0 || depth != 8 || interlace != 0) return false;
				int channels = (type == 0) ? 1 : (type == 2) ? 3 : (type == 3) ? 1 : (type == 4) ? 2 : (type == 6) ? 4 : 0;
				if (channels == 0 || (type == 3 && palette == null)) return false;

				MemoryStream raw = new MemoryStream();
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
				byte[] bytes = raw.ToArray();

				int stride = w * channels;
				byte[] prev = new byte[stride], line = new byte[stride];
				Color[] pixels = new Color[w * h];

				for (int y = 0; y < h; ++y)
				{
					int off = y * (stride + 1);
					int filter = bytes[off];
					Array.Copy(bytes, off + 1, line, 0, stride);
					Unfilter(filter, line, prev, channels);

					for (int x = 0; x < w; ++x)
					{
						int i = x * channels;
						Color32 c;

						switch (type)
						{
							case 0: c = new Color32(line[i], line[i], line[i], 255); break;
							case 4: c = new Color32(line[i], line[i], line[i], line[i + 1]); break;
							case 2: c = new Color32(line[i], line[i + 1], line[i + 2], 255); break;
							case 3:
							{
								int k = line[i];
								c = new Color32(palette[k * 3], palette[k * 3 + 1], palette[k * 3 + 2], (alpha != null && k < alpha.Length) ? alpha[k] : (byte)255);
								break;
							}
							default: c = new Color32(line[i], line[i + 1], line[i + 2], line[i + 3]); break;
						}
						pixels[(h - 1 - y) * w + x] = c;
					}
					byte[] t = prev; prev = line; line = t;
				}

				mWidth = w;
				mHeight = h;
				mPixels = pixels;
				return true;
			}
			catch (Exception) { return false; }
		}

		static void Unfilter (int filter, byte[] line, byte[] prev, int bpp)
		{
			for (int i = 0; i < line.Length; ++i)
			{
				int a = (i >= bpp) ? line[i - bpp] : 0;
				int b = prev[i];
				int c = (i >= bpp) ? prev[i - bpp] : 0;
				int v = line[i];

				switch (filter)
				{
					case 1: v += a; break;
					case 2: v += b; break;
					case 3: v += (a + b) / 2; break;
					case 4:
					{
						int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
						v += (pa <= pb && pa <= pc) ? a : (pb <= pc) ? b : c;
						break;
					}
				}
				line[i] = (byte)v;
			}
		}

		static int ReadInt (byte[] d, int p) { return (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3]; }
	}
}
