// Stand-in for the NGUI plug-in: UIRect (anchors, alpha) and UIWidget (the base of every drawn element: colour,
// alpha, depth, size, pivot, aspect ratio, visibility, greyscale state). Nothing is drawn; widgets keep what they
// are given and report it back.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }

	/// <summary>Alpha multiplied by the alpha of every UIRect above it.</summary>
	public virtual float finalAlpha
	{
		get
		{
			UIRect parentRect = parent;
			return parentRect != null ? alpha * parentRect.finalAlpha : alpha;
		}
	}

	public UIRect parent
	{
		get
		{
			Transform t = transform.parent;
			while (t != null)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) return r;
				t = t.parent;
			}
			return null;
		}
	}

	/// <summary>Anchors are kept as data: nothing is laid out against a screen, so updating them only marks the rect.</summary>
	public virtual void UpdateAnchors()
	{
		mAnchorsUpdated = Time.frameCount;
	}

	protected int mAnchorsUpdated = -1;
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	/// <summary>Called when the widget goes in or out of view (in this project's NGUI: no arguments).</summary>
	public delegate void OnVisibilityChanged();

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public AspectRatioSource mKeepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;
	public OnVisibilityChanged onVisibilityChange;

	/// <summary>Size this widget reports to layouts in place of its own, when above zero.</summary>
	public int OverrideWidth;
	public int OverrideHeight;

	/// <summary>How grey the widget is drawn: 0 full colour, 1 fully greyscale.</summary>
	public float grayscaleAmount;

	bool mLastVisible = true;
	bool mVisibleChecked;

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value)
			{
				mColor.a = value;
				MarkAsChanged();
			}
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; MarkAsChanged(); }
	}

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	public int width
	{
		get { return mWidth; }
		set
		{
			int w = Math.Max(value, minWidth);
			if (mWidth == w && mKeepAspectRatio != AspectRatioSource.BasedOnWidth) return;
			mWidth = w;
			if (mKeepAspectRatio == AspectRatioSource.BasedOnWidth && aspectRatio > 0f)
				mHeight = Math.Max(Mathf.RoundToInt(mWidth / aspectRatio), minHeight);
			MarkAsChanged();
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			int h = Math.Max(value, minHeight);
			if (mHeight == h && mKeepAspectRatio != AspectRatioSource.BasedOnHeight) return;
			mHeight = h;
			if (mKeepAspectRatio == AspectRatioSource.BasedOnHeight)
				mWidth = Math.Max(Mathf.RoundToInt(mHeight * aspectRatio), minWidth);
			MarkAsChanged();
		}
	}

	public AspectRatioSource keepAspectRatio
	{
		get { return mKeepAspectRatio; }
		set
		{
			mKeepAspectRatio = value;
			if (value != AspectRatioSource.Free && mHeight > 0) aspectRatio = (float)mWidth / mHeight;
		}
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public void SetWidth(int w) { width = w; }
	public void SetHeight(int h) { height = h; }

	public void SetDimensions(int w, int h)
	{
		mWidth = Math.Max(w, minWidth);
		mHeight = Math.Max(h, minHeight);
		if (mKeepAspectRatio != AspectRatioSource.Free && mHeight > 0) aspectRatio = (float)mWidth / mHeight;
		MarkAsChanged();
	}

	/// <summary>Places the widget so its rectangle, in its parent's space, starts at (x, y) bottom-left and has the given size.</summary>
	public virtual void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		float fx = Mathf.Floor(x + 0.5f);
		float fy = Mathf.Floor(y + 0.5f);
		int w = Mathf.FloorToInt(width + 0.5f);
		int h = Mathf.FloorToInt(height + 0.5f);
		fx += po.x * w;
		fy += po.y * h;
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(fx, fy, pos.z);
		SetDimensions(w, h);
	}

	/// <summary>The four corners of the widget in its own local space.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

	/// <summary>Visible when active in the hierarchy, enabled and not fully transparent.</summary>
	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; }
	}

	/// <summary>Told when what the widget shows changed; nothing is drawn, so only widgets that lay out (UILabel) act on it.</summary>
	public virtual void MarkAsChanged() { }

	public void SetDirty() { MarkAsChanged(); }

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.RoundToInt(pos.x);
		pos.y = Mathf.RoundToInt(pos.y);
		transform.localPosition = pos;
		transform.localScale = new Vector3(1f, 1f, transform.localScale.z);
	}

	public void Grayscale() { grayscaleAmount = 1f; MarkAsChanged(); }
	public void PartialGrayscale() { grayscaleAmount = 0.5f; MarkAsChanged(); }
	public void DoColor() { grayscaleAmount = 0f; MarkAsChanged(); }

	protected virtual void OnEnable() { MarkAsChanged(); }

	protected virtual void LateUpdate()
	{
		if (onVisibilityChange == null) return;
		bool vis = isVisible;
		if (!mVisibleChecked || vis != mLastVisible)
		{
			mVisibleChecked = true;
			mLastVisible = vis;
			onVisibilityChange();
		}
	}
}
