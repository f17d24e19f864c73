using UnityEngine;

/// <summary>
/// Put on a child of a combat effect that has to mirror with the effect: when the effect plays
/// for the other side (Refresh with -1), the child's horizontal offset, horizontal scale and
/// rotation are mirrored from how the prefab set them; 1 puts them back.
/// </summary>
public class CombatAssetUtil : MonoBehaviour
{
	private bool m_HasOriginal = false;
	private Vector3 m_OriginalPosition;
	private Vector3 m_OriginalScale;
	private Vector3 m_OriginalEuler;

	public void Refresh(int multInv)
	{
		Transform t = gameObject.transform;
		if (!m_HasOriginal)
		{
			m_HasOriginal = true;
			m_OriginalPosition = t.localPosition;
			m_OriginalScale = t.localScale;
			m_OriginalEuler = t.localEulerAngles;
		}

		t.localPosition = new Vector3(m_OriginalPosition.x * multInv, m_OriginalPosition.y, m_OriginalPosition.z);
		t.localScale = new Vector3(m_OriginalScale.x * multInv, m_OriginalScale.y, m_OriginalScale.z);
		t.localEulerAngles = new Vector3(m_OriginalEuler.x, m_OriginalEuler.y, m_OriginalEuler.z * multInv);
	}
}
