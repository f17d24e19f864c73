// Stand-in for the Unity engine: KeyCode, the keys the game asks Input about.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27, Space = 32, BackQuote = 96,
		A = 97, D = 100, E = 101, F = 102, I = 105, N = 110, R = 114, S = 115, T = 116, W = 119
	}
}
