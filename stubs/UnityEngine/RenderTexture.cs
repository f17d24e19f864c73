// Stand-in for the Unity engine: RenderTexture, a render target that keeps its settings (nothing is drawn into it).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.width = width;
			this.height = height;
		}

		public bool autoGenerateMips { get; set; } = true;

		public void Release() { }

		public void DiscardContents() { }
	}
}
