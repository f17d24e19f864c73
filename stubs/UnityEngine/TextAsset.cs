// Stand-in for the Unity engine: TextAsset, a text or binary file of the Resources folder.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] content;

		internal TextAsset(string name, byte[] content)
		{
			this.name = name;
			this.content = content;
		}

		/// <summary>The content as UTF-8 text, a byte order mark left out.</summary>
		public string text
		{
			get
			{
				bool bom = content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF;
				return bom ? Encoding.UTF8.GetString(content, 3, content.Length - 3) : Encoding.UTF8.GetString(content);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}
