// Stand-in for the Unity engine: placeholder while the engine stand-in is written.
namespace UnityEngine
{
	public class Object
	{
	}
}
