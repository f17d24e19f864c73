// Stand-in for the LZMA plug-in's helper: decodes a .lzma file (5 bytes of coder properties, the unpacked size as 8 bytes little-endian or all ones when unknown, then the packed stream) with the LZMA decoder of the SharpCompress package.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

public static class LZMAtools
{
	public static byte[] DecompressLZMAByteArrayToByteArray(byte[] data)
	{
		byte[] properties = new byte[5];
		Array.Copy(data, 0, properties, 0, 5);
		long outSize = BitConverter.ToInt64(data, 5);
		using (MemoryStream input = new MemoryStream(data, 13, data.Length - 13))
		using (LzmaStream decoder = new LzmaStream(properties, input, data.Length - 13, outSize))
		using (MemoryStream output = new MemoryStream())
		{
			decoder.CopyTo(output);
			return output.ToArray();
		}
	}
}
