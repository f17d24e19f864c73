// Stand-in for the NGUI plug-in: UIGrid, which lays its active children out left to right from its origin in
// cells of cellWidth x cellHeight, maxPerLine to a line (lines going down), in the order onCustomSort gives.
// A child widget's OverrideWidth/OverrideHeight, when set, takes the place of the cell size for that child.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public Comparison<Transform> onCustomSort;

	/// <summary>The active children the grid lays out, in sorted order.</summary>
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (t && t.gameObject.activeSelf) list.Add(t);
		}
		if (onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index < list.Count ? list[index] : null;
	}

	/// <summary>Makes the transform a child of the grid and lays the grid out again.</summary>
	public void AddChild(Transform trans)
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

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	/// <summary>Lays out the children now.</summary>
	public virtual void Reposition()
	{
		ResetPosition(GetChildList());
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

	/// <summary>Each line runs along x and is as deep as its deepest cell; the first cell sits at the origin.</summary>
	protected virtual void ResetPosition(List<Transform> list)
	{
		float along = 0f, across = 0f, lineDepth = 0f;
		int inLine = 0;
		foreach (Transform t in list)
		{
			t.localPosition = new Vector3(along, -across, t.localPosition.z);
			along += CellW(t);
			lineDepth = Mathf.Max(lineDepth, CellH(t));
			if (maxPerLine > 0 && ++inLine >= maxPerLine)
			{
				inLine = 0;
				along = 0f;
				across += lineDepth;
				lineDepth = 0f;
			}
		}
	}
}
