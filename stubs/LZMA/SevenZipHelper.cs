// Stand-in of the LZMA SDK's SevenZipHelper: byte-array Compress/Decompress, handing the coding to SharpCompress's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
	/// <summary>
	/// Frame of a compressed array: 5 property bytes, the uncompressed length as 8 bytes little-endian, then the LZMA stream.
	/// </summary>
	public static class SevenZipHelper
	{
		// Dictionary of 8 MiB and 128 fast bytes, the helper's usual settings; no end marker, the length says where to stop.
		private const int Dictionary = 1 << 23;
		private const int NumFastBytes = 128;

		public static byte[] Compress(byte[] inputBytes)
		{
			MemoryStream packed = new MemoryStream();
			byte[] properties;
			using (LzmaStream encoder = new LzmaStream(new LzmaEncoderProperties(false, Dictionary, NumFastBytes), false, packed))
			{
				encoder.Write(inputBytes, 0, inputBytes.Length);
				properties = encoder.Properties;
			}
			byte[] stream = packed.ToArray();

			MemoryStream output = new MemoryStream();
			output.Write(properties, 0, 5);
			long fileSize = inputBytes.Length;
			for (int i = 0; i < 8; i++)
			{
				output.WriteByte((byte)(fileSize >> (8 * i)));
			}
			output.Write(stream, 0, stream.Length);
			return output.ToArray();
		}

		public static byte[] Decompress(byte[] inputBytes)
		{
			MemoryStream input = new MemoryStream(inputBytes);
			byte[] properties = new byte[5];
			if (input.Read(properties, 0, 5) != 5)
			{
				throw new Exception("input .lzma is too short");
			}
			long outSize = 0;
			for (int i = 0; i < 8; i++)
			{
				int v = input.ReadByte();
				if (v < 0)
				{
					throw new Exception("Can't Read 1");
				}
				outSize |= ((long)(byte)v) << (8 * i);
			}
			long compressedSize = input.Length - input.Position;
			byte[] output = new byte[outSize];
			using (LzmaStream decoder = new LzmaStream(properties, input, compressedSize, outSize))
			{
				int done = 0;
				while (done < output.Length)
				{
					int n = decoder.Read(output, done, output.Length - done);
					if (n <= 0)
					{
						throw new Exception("Data Error");
					}
					done += n;
				}
			}
			return output;
		}
	}
}
