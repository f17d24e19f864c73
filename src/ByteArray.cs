/*
 * Holds a byte array and copies one stream into another in 4096-byte chunks until Read returns
 * zero.
 */
using System.IO;

public class ByteArray
{
	public byte[] Bytes{ get; set; }

	public static void CopyStream(Stream src, Stream dest) {
			byte[] buffer = new byte[4096];
			int read;
			
			while ((read = src.Read(buffer, 0, buffer.Length)) != 0) {
				dest.Write(buffer, 0, read);
			}
	}
}
