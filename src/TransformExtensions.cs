using UnityEngine;

/// <summary>
/// Sets one part of a transform's local placement, leaving the rest as it is.
/// </summary>
public static class TransformExtensions
{
	public static void setLocalX(this Transform transform, float x)
	{
		Vector3 position = transform.localPosition;
		position.x = x;
		transform.localPosition = position;
	}

	public static void setLocalY(this Transform transform, float y)
	{
		Vector3 position = transform.localPosition;
		position.y = y;
		transform.localPosition = position;
	}

	/// <summary>
	/// The same scale on every axis.
	/// </summary>
	public static void setLocalScale(this Transform transform, float scale)
	{
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
