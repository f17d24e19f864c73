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

	int mRebuildFrame = -1;

	/// <summary>The frame the panel was last asked to rebuild its draw calls (nothing is drawn).</summary>
	public int lastRebuildFrame { get { return mRebuildFrame; } }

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

	public Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public bool hasClipping { get { return mClipping == Clipping.SoftClip || mClipping == Clipping.TextureMask; } }

	/// <summary>Clip region (centre x, centre y, width, height) before the offset.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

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

	public void Refresh() { mRebuildFrame = Time.frameCount; }

	public void RebuildAllDrawCalls() { mRebuildFrame = Time.frameCount; }
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

	public Scaling scalingStyle = Scaling.Constrained;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	/// <summary>The height of the virtual screen the UI is laid out in.</summary>
	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.Flexible)
			{
				int h = Screen.height > 0 ? Screen.height : manualHeight;
				return Mathf.Clamp(h, minimumHeight, maximumHeight);
			}
			return manualHeight;
		}
	}
}
