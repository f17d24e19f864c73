using UnityEngine;

/// <summary>
/// A sprite tinted with a colour gradient; Grayscale turns its tint to grey (for locked items).
/// </summary>
public class UIGradientSprite : UISprite
{
	public void Grayscale()
	{
		Color tint = color;
		float grey = tint.r * 0.299f + tint.g * 0.587f + tint.b * 0.114f;
		color = new Color(grey, grey, grey, tint.a);
	}
}
