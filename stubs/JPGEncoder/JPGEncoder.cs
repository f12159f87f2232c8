// Stand-in of the community JPGEncoder script: encodes a Texture2D as a baseline JPEG, handing the coding to StbImageWriteSharp.
using System.IO;
using UnityEngine;
using StbImageWriteSharp;

public class JPGEncoder
{
	private byte[] bytes;

	/// <summary>
	/// Encodes at once; quality runs 1..100 as in the original.
	/// </summary>
	public JPGEncoder(Texture2D texture, float quality)
	{
		int width = texture.width;
		int height = texture.height;
		Color[] pixels = texture.GetPixels();
		// The texture's rows run bottom to top, a JPEG's top to bottom.
		byte[] rgb = new byte[width * height * 3];
		for (int y = 0; y < height; y++)
		{
			int row = (height - 1 - y) * width;
			for (int x = 0; x < width; x++)
			{
				Color c = pixels[y * width + x];
				int o = (row + x) * 3;
				rgb[o] = ToByte(c.r);
				rgb[o + 1] = ToByte(c.g);
				rgb[o + 2] = ToByte(c.b);
			}
		}
		int q = Mathf.Clamp((int)quality, 1, 100);
		using (MemoryStream stream = new MemoryStream())
		{
			new ImageWriter().WriteJpg(rgb, width, height, ColorComponents.RedGreenBlue, stream, q);
			bytes = stream.ToArray();
		}
	}

	public byte[] GetBytes()
	{
		return bytes;
	}

	private static byte ToByte(float v)
	{
		return (byte)Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255);
	}
}
