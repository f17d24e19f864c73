// Stand-in for the Unity engine: WWWForm, the fields of a POST (url-encoded, or multipart with binary parts).
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		sealed class Part
		{
			internal string name;
			internal byte[] content;
			internal string fileName;
			internal string mimeType;
		}

		readonly List<Part> parts = new List<Part>();
		readonly string boundary = "----UnityStandIn" + System.Guid.NewGuid().ToString("N");
		bool multipart;

		public void AddField(string fieldName, string value)
		{
			parts.Add(new Part { name = fieldName, content = Encoding.UTF8.GetBytes(value ?? "") });
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			AddBinaryData(fieldName, contents, fileName, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			multipart = true;
			parts.Add(new Part { name = fieldName, content = contents, fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? "application/octet-stream" });
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				result["Content-Type"] = multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";
				return result;
			}
		}

		public byte[] data
		{
			get { return multipart ? Multipart() : UrlEncoded(); }
		}

		byte[] UrlEncoded()
		{
			StringBuilder text = new StringBuilder();
			foreach (Part part in parts)
			{
				if (text.Length > 0)
					text.Append('&');
				text.Append(WWW.EscapeURL(part.name)).Append('=').Append(WebUtility.UrlEncode(Encoding.UTF8.GetString(part.content)));
			}
			return Encoding.UTF8.GetBytes(text.ToString());
		}

		byte[] Multipart()
		{
			MemoryStream stream = new MemoryStream();
			foreach (Part part in parts)
			{
				StringBuilder head = new StringBuilder();
				head.Append("--").Append(boundary).Append("\r\n");
				head.Append("Content-Disposition: form-data; name=\"").Append(part.name).Append('"');
				if (part.fileName != null)
					head.Append("; filename=\"").Append(part.fileName).Append("\"\r\nContent-Type: ").Append(part.mimeType);
				else
					head.Append("\r\nContent-Type: text/plain; charset=utf-8");
				head.Append("\r\n\r\n");
				byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
				stream.Write(headBytes, 0, headBytes.Length);
				stream.Write(part.content, 0, part.content.Length);
				stream.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
			}
			byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
			stream.Write(end, 0, end.Length);
			return stream.ToArray();
		}
	}
}
