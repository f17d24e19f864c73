// Stand-in for the Unity engine: small enums and constants (platform, orientation, texture and render settings).
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11
	}

	public enum DeviceOrientation
	{
		LandscapeLeft = 3, LandscapeRight = 4
	}

	public enum ScreenOrientation
	{
		LandscapeLeft = 3, LandscapeRight = 4
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum FilterMode { Bilinear = 1, Trilinear = 2 }

	public enum TextureWrapMode { Clamp = 1 }

	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

	public enum RenderTextureReadWrite { Default }
}
