// Stand-in for the Unity engine: the UnityEngine.UI and UnityEngine.EventSystems namespaces that scripts import.
// No script uses a type from them; each holds one marker so the namespace exists.
namespace UnityEngine.UI
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.EventSystems
{
	internal static class NamespaceMarker
	{
	}
}
