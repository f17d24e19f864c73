using UnityEngine;

/// <summary>
/// Generic data component.
/// </summary>
public class GenericDataComponent : MonoBehaviour
{
	/// <summary>
	/// Stays 0 until SetYOffset writes it.
	/// </summary>
	protected float YOffset;

	/// <summary>
	/// Gets the Y offset.
	/// </summary>
	/// <returns>The Y offset.</returns>
	/// <param name="go">Game Object.</param>
	/// <param name="defaultValue">Default value of Y.</param>
	public static float GetYOffset (GameObject go, float defaultValue)
	{
		if (go == null) {
			return defaultValue;
		}
		GenericDataComponent gdc = go.GetComponent<GenericDataComponent> ();
		if (gdc == null) {
			return defaultValue;
		}
		return gdc.YOffset;
	}

	/// <summary>
	/// Sets the Y offset.
	/// </summary>
	/// <param name="go">Game Object.</param>
	/// <param name="value">Value of Y.</param>
	public static void SetYOffset (GameObject go, float value)
	{
		if (go == null) {
			return;
		}
		GenericDataComponent gdc = go.GetComponent<GenericDataComponent> ();
		if (gdc == null) {
			// Adds the component on first use, so a later GetYOffset returns this value instead of
			// the default.
			gdc = go.AddComponent<GenericDataComponent> ();
		}
		gdc.YOffset = value;
	}

}
