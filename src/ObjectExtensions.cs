/*
 * Logs the name and value of each public field of a Unity object through GameLog.debug, using
 * reflection.
 */
using UnityEngine;
using System.Reflection;

public static class ObjectExtensions
{

	public static void DescribeFields(this UnityEngine.Object obj)
	{
		foreach (var field in obj.GetType().GetFields())
		{
			GameLog.debug("   " + field.Name + " : " + field.GetValue(obj));
		}
	}
}
