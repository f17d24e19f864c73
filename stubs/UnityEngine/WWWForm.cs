// Stand-in for the Unity engine: WWWForm, the fields of a POST, url-encoded.
using System.Collections.Generic;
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
		}

		readonly List<Part> parts = new List<Part>();

		public void AddField(string fieldName, string value)
		{
			parts.Add(new Part { name = fieldName, content = Encoding.UTF8.GetBytes(value ?? "") });
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				result["Content-Type"] = "application/x-www-form-urlencoded";
				return result;
			}
		}

		public byte[] data
		{
			get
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
		}
	}
}
