using UnityEngine;

/// <summary>
/// Lets a 2D Toolkit object (a hero rig) draw among NGUI widgets: its renderers are sorted just in
/// front of, or just behind, the target widget.
/// </summary>
public class UItk2dObject : MonoBehaviour
{
	public enum RenderType
	{
		BACK,
		FRONT
	}

	public UIWidget m_target;

	public RenderType m_type = RenderType.FRONT;

	private void LateUpdate()
	{
		if (m_target == null)
		{
			return;
		}

		int order = m_type == RenderType.FRONT ? m_target.depth + 1 : m_target.depth - 1;
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			renderer.sortingOrder = order;
		}
	}
}
