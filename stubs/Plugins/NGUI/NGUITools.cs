// Stand-in for the NGUI plug-in: NGUITools (object helpers: depth adjustment, destroy, camera lookup by layer,
// parent search) and NGUIMath (pivot offsets).
using UnityEngine;

public static class NGUITools
{
	/// <summary>Finds the camera drawing the layer: a UICamera's camera on that layer or culling it first, then any camera.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (UICamera uic in UICamera.list)
		{
			Camera cam = uic.cachedCamera;
			if (cam != null && (cam.gameObject.layer == layer || (cam.cullingMask & mask) != 0)) return cam;
		}
		Camera[] cams = Camera.allCameras;
		foreach (Camera cam in cams)
			if (cam != null && cam.gameObject.layer == layer) return cam;
		foreach (Camera cam in cams)
			if (cam != null && (cam.cullingMask & mask) != 0) return cam;
		return null;
	}

	/// <summary>Adds the adjustment to the depth of the panels under the object (or, with no panel, its widgets).</summary>
	public static void AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return;
		if (go.GetComponent<UIPanel>() != null)
		{
			UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel p in panels) p.depth = p.depth + adjustment;
			return;
		}
		if (FindInParents<UIPanel>(go) == null) return;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		foreach (UIWidget w in widgets) w.depth = w.depth + adjustment;
	}

	public static void Destroy(UnityEngine.Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		UnityEngine.Object.Destroy(obj);
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		Transform t = go.transform;
		while (t != null)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
			t = t.parent;
		}
		return null;
	}
}

public static class NGUIMath
{
	/// <summary>Where the pivot sits in the widget's rectangle, (0,0) bottom-left to (1,1) top-right.</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}
}
