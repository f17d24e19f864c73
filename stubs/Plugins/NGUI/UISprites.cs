// Stand-in for the NGUI plug-in: UIBasicSprite, UISprite (a sprite by name) and UITexture (a texture widget).
// No art is drawn; each keeps the sprite name / texture / type / flip it is given.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected Flip mFlip = Flip.Nothing;
	[SerializeField] protected float mFillAmount = 1f;

	public virtual Type type
	{
		get { return mType; }
		set { if (mType != value) { mType = value; MarkAsChanged(); } }
	}

	public Flip flip
	{
		get { return mFlip; }
		set { if (mFlip != value) { mFlip = value; MarkAsChanged(); } }
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); }
		}
	}
}

public class UISprite : UIBasicSprite
{
	[SerializeField] string mSpriteName;

	public string spriteName
	{
		get { return mSpriteName; }
		set { if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } }
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	Vector4 mBorder = Vector4.zero;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
	}

	public Vector4 border
	{
		get { return mBorder; }
		set { if (mBorder != value) { mBorder = value; MarkAsChanged(); } }
	}

	/// <summary>Sizes the widget to its texture when it has one.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex != null && mType != Type.Tiled)
		{
			int w = tex.width;
			int h = tex.height;
			if ((w & 1) == 1) ++w;
			if ((h & 1) == 1) ++h;
			SetDimensions(w, h);
		}
	}
}
