// Stand-in for the NGUI plug-in: the tweens the game uses — TweenAlpha and TweenColor (on a widget or panel, or,
// in this project, a 2D Toolkit sprite), TweenPosition (local; this project's originIsCenterScreen
// measures from the centre of the UIRoot's screen), TweenScale and TweenRotation.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;
	tk2dBaseSprite mSprite;
	bool mCached;

	void Cache()
	{
		mCached = true;
		mRect = GetComponent<UIRect>();
		if (mRect == null) mSprite = GetComponent<tk2dBaseSprite>();
	}

	public float value
	{
		get
		{
			if (!mCached) Cache();
			if (mRect != null) return mRect.alpha;
			if (mSprite != null) return mSprite.color.a;
			return 1f;
		}
		set
		{
			if (!mCached) Cache();
			if (mRect != null) mRect.alpha = value;
			else if (mSprite != null)
			{
				Color c = mSprite.color;
				c.a = value;
				mSprite.color = c;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;
	tk2dBaseSprite mSprite;
	bool mCached;

	void Cache()
	{
		mCached = true;
		mWidget = GetComponent<UIWidget>();
		if (mWidget == null) mSprite = GetComponent<tk2dBaseSprite>();
	}

	public Color value
	{
		get
		{
			if (!mCached) Cache();
			if (mWidget != null) return mWidget.color;
			if (mSprite != null) return mSprite.color;
			return Color.black;
		}
		set
		{
			if (!mCached) Cache();
			if (mWidget != null) mWidget.color = value;
			else if (mSprite != null) mSprite.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }


}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	/// <summary>from/to are measured from the centre of the UI screen (the UIRoot's virtual screen) rather than the parent's origin.</summary>
	public bool originIsCenterScreen;

	/// <summary>The point from/to are measured from, in the parent's space.</summary>
	Vector3 Origin()
	{
		if (!originIsCenterScreen) return Vector3.zero;
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		if (root == null) return Vector3.zero;
		float h = root.activeHeight;
		float w = Screen.height > 0 ? h * Screen.width / Screen.height : h;
		return new Vector3(w * 0.5f, h * 0.5f, 0f);
	}

	public Vector3 value
	{
		get { return transform.localPosition - Origin(); }
		set { transform.localPosition = value + Origin(); }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }


}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }


}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Quaternion value
	{
		get { return transform.localRotation; }
		set { transform.localRotation = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
	}


}
