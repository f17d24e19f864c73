// Stand-in for the NGUI plug-in: UIScrollView (moves its content inside its clipped panel: the view's transform
// moves and the panel's clip offset moves back the other way, as NGUI does), UIDragScrollView (forwards presses
// on an item to its scroll view) and UICenterOnChild (scrolls so a child sits at the centre of the view).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	public bool disableDragIfFits;
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	protected UIPanel mPanel;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
	}

	/// <summary>Bounds (centre, size) of the widgets under the view, in the view's space.</summary>
	public virtual Bounds bounds
	{
		get
		{
			Transform me = transform;
			UIWidget[] widgets = GetComponentsInChildren<UIWidget>(false);
			bool any = false;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			foreach (UIWidget w in widgets)
			{
				if (!w.enabled) continue;
				foreach (Vector3 c in w.localCorners)
				{
					Vector3 p = me.InverseTransformPoint(w.transform.TransformPoint(c));
					if (!any) { min = max = p; any = true; }
					else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
				}
			}
			Bounds b = new Bounds(Vector3.zero, Vector3.zero);
			if (any) b.SetMinMax(min, max);
			return b;
		}
	}

	/// <summary>Moves the content by the relative amount (the view moves, the clip region follows the other way).</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null)
		{
			Vector2 co = p.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			p.clipOffset = co;
		}
	}

	/// <summary>Puts the content back at its start: its contentPivot corner on the same corner of the clip region.</summary>
	public virtual void ResetPosition()
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		Vector4 clip = p.finalClipRegion;
		Vector2 po = NGUIMath.GetPivotOffset(contentPivot);
		float contentX = b.min.x + b.size.x * po.x;
		float contentY = b.min.y + b.size.y * po.y;
		float clipX = clip.x - clip.z * 0.5f + clip.z * po.x;
		float clipY = clip.y - clip.w * 0.5f + clip.w * po.y;
		Vector3 delta = Vector3.zero;
		if (canMoveHorizontally) delta.x = clipX - contentX;
		if (canMoveVertically) delta.y = clipY - contentY;
		if (delta != Vector3.zero) MoveRelative(delta);
	}

	/// <summary>Keeps the content inside the clip region along the directions it moves.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		UIPanel p = panel;
		if (p == null) return false;
		Bounds b = bounds;
		Vector4 clip = p.finalClipRegion;
		float cMinX = clip.x - clip.z * 0.5f, cMaxX = clip.x + clip.z * 0.5f;
		float cMinY = clip.y - clip.w * 0.5f, cMaxY = clip.y + clip.w * 0.5f;
		Vector3 delta = Vector3.zero;
		if (canMoveHorizontally) delta.x = Constrain(b.min.x, b.max.x, cMinX, cMaxX);
		if (canMoveVertically) delta.y = Constrain(b.min.y, b.max.y, cMinY, cMaxY);
		if (delta.sqrMagnitude > 0.001f)
		{
			MoveRelative(delta);
			return true;
		}
		return false;
	}

	static float Constrain(float min, float max, float cMin, float cMax)
	{
		float size = max - min, cSize = cMax - cMin;
		if (size <= cSize)
		{
			// Content smaller than the view: keep it from leaving the view.
			if (min < cMin) return cMin - min;
			if (max > cMax) return cMax - max;
			return 0f;
		}
		if (min > cMin) return cMin - min;
		if (max < cMax) return cMax - max;
		return 0f;
	}

	/// <summary>A press on the content (true) or its release (false); the release keeps the content in view.</summary>
	public void Press(bool pressed)
	{
		if (!pressed && panel != null && panel.hasClipping) RestrictWithinBounds(true);
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	UIScrollView Find()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		return scrollView;
	}

	void OnPress(bool pressed)
	{
		UIScrollView sv = Find();
		if (enabled && sv != null && gameObject.activeInHierarchy) sv.Press(pressed);
	}
}

public class UICenterOnChild : MonoBehaviour
{
	UIScrollView mScrollView;

	/// <summary>Scrolls the view holding this object so the target sits at the centre of its clip region.</summary>
	public void CenterOn(Transform target)
	{
		if (target == null) return;
		if (mScrollView == null) mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (mScrollView == null || mScrollView.panel == null) return;
		UIPanel panel = mScrollView.panel;
		Vector4 clip = panel.finalClipRegion;
		Vector3 cp = panel.transform.InverseTransformPoint(target.position);
		Vector3 offset = new Vector3(cp.x - clip.x, cp.y - clip.y, 0f);
		if (!mScrollView.canMoveHorizontally) offset.x = 0f;
		if (!mScrollView.canMoveVertically) offset.y = 0f;
		mScrollView.MoveRelative(-offset);
	}
}
