// Stand-in for the NGUI plug-in: UIGrid, which lays its (active) children out in cells of cellWidth x cellHeight,
// maxPerLine to a line, in the order its sorting gives. A child widget's OverrideWidth/OverrideHeight, when set,
// takes the place of the cell size for that child.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	protected bool mReposition;
	protected bool mInitDone;

	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	/// <summary>The children the grid lays out (active ones only with hideInactive), in sorted order.</summary>
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || (t && t.gameObject.activeSelf)) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic) list.Sort(SortByName);
		else if (sorting == Sorting.Horizontal) list.Sort(SortHorizontal);
		else if (sorting == Sorting.Vertical) list.Sort(SortVertical);
		else if (onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index < list.Count ? list[index] : null;
	}

	/// <summary>Makes the transform a child of the grid and lays the grid out again.</summary>
	public void AddChild(Transform trans) { AddChild(trans, true); }

	public void AddChild(Transform trans, bool sort)
	{
		if (trans == null) return;
		trans.parent = transform;
		ResetPosition(GetChildList());
	}

	/// <summary>Takes the transform out of the layout (it stays a child) and lays the rest out again.</summary>
	public bool RemoveChild(Transform t)
	{
		List<Transform> list = GetChildList();
		if (list.Remove(t))
		{
			ResetPosition(list);
			return true;
		}
		return false;
	}

	public static int SortByName(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }
	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	protected virtual void Init() { mInitDone = true; }

	protected virtual void Start()
	{
		if (!mInitDone) Init();
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		if (mReposition) Reposition();
		enabled = false;
	}

	/// <summary>Lays out the children now and calls onReposition.</summary>
	public virtual void Reposition()
	{
		if (!mInitDone) Init();
		mReposition = false;
		ResetPosition(GetChildList());
		if (onReposition != null) onReposition();
	}

	float CellW(Transform t)
	{
		UIWidget w = t.GetComponent<UIWidget>();
		return (w != null && w.OverrideWidth > 0) ? w.OverrideWidth : cellWidth;
	}

	float CellH(Transform t)
	{
		UIWidget w = t.GetComponent<UIWidget>();
		return (w != null && w.OverrideHeight > 0) ? w.OverrideHeight : cellHeight;
	}

	protected virtual void ResetPosition(List<Transform> list)
	{
		mReposition = false;

		// Lines run along x (Horizontal) or down y (Vertical); each line is as deep as its deepest cell.
		float along = 0f, across = 0f, lineDepth = 0f;
		float maxAlong = 0f;
		int inLine = 0;
		List<Vector3> positions = new List<Vector3>(list.Count);
		foreach (Transform t in list)
		{
			float w = CellW(t), h = CellH(t);
			float z = t.localPosition.z;
			if (arrangement == Arrangement.Horizontal)
			{
				positions.Add(new Vector3(along, -across, z));
				along += w;
				lineDepth = Mathf.Max(lineDepth, h);
			}
			else
			{
				positions.Add(new Vector3(across, -along, z));
				along += h;
				lineDepth = Mathf.Max(lineDepth, w);
			}
			maxAlong = Mathf.Max(maxAlong, along);
			if (maxPerLine > 0 && ++inLine >= maxPerLine)
			{
				inLine = 0;
				along = 0f;
				across += lineDepth;
				lineDepth = 0f;
			}
		}
		float totalAcross = across + lineDepth;

		// The pivot decides which point of the laid-out block sits at the grid's origin; cells are measured
		// from their first cell's centre, as NGUI does.
		Vector2 po = NGUIMath.GetPivotOffset(pivot);
		float spanX, spanY;
		if (arrangement == Arrangement.Horizontal)
		{
			spanX = Mathf.Max(0f, maxAlong - cellWidth);
			spanY = Mathf.Max(0f, totalAcross - cellHeight);
		}
		else
		{
			spanX = Mathf.Max(0f, totalAcross - cellWidth);
			spanY = Mathf.Max(0f, maxAlong - cellHeight);
		}
		float fx = Mathf.Lerp(0f, spanX, po.x);
		float fy = Mathf.Lerp(-spanY, 0f, po.y);
		for (int i = 0; i < list.Count; i++)
		{
			Vector3 p = positions[i];
			p.x -= fx;
			p.y -= fy;
			list[i].localPosition = p;
		}
	}
}
