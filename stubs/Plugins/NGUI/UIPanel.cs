// Stand-in for the NGUI plug-in: UIPanel (groups widgets: alpha, depth, clip region; nothing is drawn) and
// UIRoot (the UI's virtual screen height).
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;
	[SerializeField] Clipping mClipping = Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public bool hasClipping { get { return mClipping == Clipping.SoftClip || mClipping == Clipping.TextureMask; } }

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>The clip region as seen: base region moved by the clip offset; without clipping, the UIRoot's screen.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping != Clipping.None)
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
			UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
			float h = root != null ? root.activeHeight : Screen.height;
			float w = Screen.height > 0 ? h * Screen.width / Screen.height : h;
			return new Vector4(mClipOffset.x, mClipOffset.y, w, h);
		}
	}

	/// <summary>Sets the clip region so its bottom-left corner is (x, y) in the panel's space with the given size.</summary>
	public void SetRect(float x, float y, float width, float height)
	{
		int w = Mathf.FloorToInt(width + 0.5f);
		int h = Mathf.FloorToInt(height + 0.5f);
		mClipRange = new Vector4(x + w * 0.5f - mClipOffset.x, y + h * 0.5f - mClipOffset.y, w, h);
	}

	// Nothing is drawn, so the panel has no draw calls to rebuild.
	public void Refresh() { }

	public void RebuildAllDrawCalls() { }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	/// <summary>The height of the virtual screen the UI is laid out in (NGUI's constrained scaling: the set height).</summary>
	public int activeHeight { get { return manualHeight; } }
}
