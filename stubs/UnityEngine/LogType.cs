// Stand-in for the Unity engine: LogType, the kind of message a log callback receives.
namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
}
