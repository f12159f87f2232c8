// Stand-in of the engine's textures: Texture, Texture2D (pixels in memory, PNG/JPEG through StbImageSharp/StbImageWriteSharp), RenderTexture, and their enums.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		ARGB32 = 5
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }

		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	/// <summary>
	/// Pixels are kept row by row from the bottom row up, 8 bits a channel as the formats hold them.
	/// A new texture is transparent black.
	/// </summary>
	public sealed class Texture2D : Texture
	{
		TextureFormat m_Format;
		Color[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Format = format;
			Allocate(width, height);
		}

		public TextureFormat format { get { return m_Format; } }

		void Allocate(int w, int h)
		{
			m_Width = w;
			m_Height = h;
			m_Pixels = new Color[w * h];
			Color blank = Stored(Color.clear);
			for (int i = 0; i < m_Pixels.Length; i++)
			{
				m_Pixels[i] = blank;
			}
		}

		// What the format keeps of a colour: 8 bits a channel; RGB24 has no alpha and reads opaque.
		Color Stored(Color c)
		{
			return new Color(Byte(c.r) / 255f, Byte(c.g) / 255f, Byte(c.b) / 255f, m_Format == TextureFormat.RGB24 ? 1f : Byte(c.a) / 255f);
		}

		static byte Byte(float v)
		{
			return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
		}

		/// <summary>
		/// Coordinates outside the texture wrap or clamp by wrapMode.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0)
			{
				return Color.clear;
			}
			if (wrapMode == TextureWrapMode.Clamp)
			{
				x = Mathf.Clamp(x, 0, m_Width - 1);
				y = Mathf.Clamp(y, 0, m_Height - 1);
			}
			else
			{
				x = ((x % m_Width) + m_Width) % m_Width;
				y = ((y % m_Height) + m_Height) % m_Height;
			}
			return m_Pixels[x + y * m_Width];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
			{
				return;
			}
			m_Pixels[x + y * m_Width] = Stored(color);
		}

		public Color[] GetPixels()
		{
			return (Color[])m_Pixels.Clone();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(m_Pixels, x + (y + j) * m_Width, block, j * blockWidth, blockWidth);
			}
			return block;
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(0, 0, m_Width, m_Height, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors == null || colors.Length < blockWidth * blockHeight)
			{
				throw new ArgumentException("Array size must be at least width*height");
			}
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					m_Pixels[x + i + (y + j) * m_Width] = Stored(colors[i + j * blockWidth]);
				}
			}
		}

		void CheckBlock(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
			{
				throw new ArgumentException("Texture rectangle is out of bounds");
			}
		}

		/// <summary>
		/// Uploads the pixels to the graphics card; here the pixels in memory are all there is.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
		}

		/// <summary>
		/// Decodes PNG or JPEG data and takes its size; PNG gives ARGB32, JPEG RGB24. Other or broken
		/// data returns false and leaves the texture as it was.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 4)
			{
				return false;
			}
			bool png = data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
			bool jpeg = data[0] == 0xFF && data[1] == 0xD8;
			if (!png && !jpeg)
			{
				return false;
			}
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			if (image == null || image.Data == null)
			{
				return false;
			}
			m_Format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			Allocate(image.Width, image.Height);
			byte[] d = image.Data;
			for (int row = 0; row < m_Height; row++)
			{
				// Image rows run from the top; texture rows from the bottom.
				int y = m_Height - 1 - row;
				for (int x = 0; x < m_Width; x++)
				{
					int o = (row * m_Width + x) * 4;
					m_Pixels[x + y * m_Width] = Stored(new Color(d[o] / 255f, d[o + 1] / 255f, d[o + 2] / 255f, d[o + 3] / 255f));
				}
			}
			return true;
		}

		/// <summary>
		/// PNG of the pixels: RGB for RGB24, RGBA otherwise.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			bool alpha = m_Format != TextureFormat.RGB24;
			int channels = alpha ? 4 : 3;
			byte[] d = new byte[m_Width * m_Height * channels];
			for (int row = 0; row < m_Height; row++)
			{
				int y = m_Height - 1 - row;
				for (int x = 0; x < m_Width; x++)
				{
					Color c = m_Pixels[x + y * m_Width];
					int o = (row * m_Width + x) * channels;
					d[o] = Byte(c.r);
					d[o + 1] = Byte(c.g);
					d[o + 2] = Byte(c.b);
					if (alpha)
					{
						d[o + 3] = Byte(c.a);
					}
				}
			}
			using (MemoryStream stream = new MemoryStream())
			{
				new ImageWriter().WritePng(d, m_Width, m_Height, alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Copies the source rect of RenderTexture.active (or of the screen when none is active, which
		/// holds black since nothing is drawn) to destX, destY. Pixels outside either are skipped.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			RenderTexture target = RenderTexture.active;
			int sw = target != null ? target.width : Screen.width;
			int sh = target != null ? target.height : Screen.height;
			int x0 = (int)source.x;
			int y0 = (int)source.y;
			int w = (int)source.width;
			int h = (int)source.height;
			for (int j = 0; j < h; j++)
			{
				for (int i = 0; i < w; i++)
				{
					int sx = x0 + i;
					int sy = y0 + j;
					int dx = destX + i;
					int dy = destY + j;
					if (sx < 0 || sy < 0 || sx >= sw || sy >= sh || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height)
					{
						continue;
					}
					m_Pixels[dx + dy * m_Width] = Stored(target != null ? target.m_Pixels[sx + sy * sw] : Color.black);
				}
			}
		}
	}

	/// <summary>
	/// A render target's pixels; a new one is transparent black and stays so, since nothing is drawn.
	/// </summary>
	public sealed class RenderTexture : Texture
	{
		internal Color[] m_Pixels;

		public static RenderTexture active;

		public int depth;

		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			m_Pixels = new Color[width * height];
		}
	}
}
