// Stand-in for the Unity engine: RenderTexture, a render target that keeps its settings (nothing is drawn into it).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
			this.readWrite = readWrite;
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
			: this(width, height, depth, format, RenderTextureReadWrite.Default) { }

		public RenderTexture(int width, int height, int depth)
			: this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }

		public static RenderTexture active { get; set; }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public RenderTextureReadWrite readWrite { get; private set; }
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;
		public int antiAliasing { get; set; } = 1;

		bool m_Created;

		public bool Create()
		{
			m_Created = true;
			return true;
		}

		public bool IsCreated() { return m_Created; }

		public void Release() { m_Created = false; }

		public void DiscardContents() { }
	}
}
