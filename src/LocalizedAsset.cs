using UnityEngine;

/// <summary>
/// An image with text drawn in it, shown in the player's language: on a sprite, the sprite named
/// BaseName + "_" + language code; on a texture, the Resources texture named that way. English
/// (and no language) shows BaseName itself. Language calls LocalizeAsset on every one after
/// switching.
/// </summary>
public class LocalizedAsset : MonoBehaviour
{
	/// <summary>
	/// The English asset's name; taken from the sprite or texture on first use when left empty.
	/// </summary>
	public string BaseName;

	public void LocalizeAsset()
	{
		LanguageCode language = Language.CurrentLanguage();
		UISprite sprite = gameObject.GetComponent<UISprite>();
		UITexture texture = gameObject.GetComponent<UITexture>();

		if (string.IsNullOrEmpty(BaseName))
		{
			if (sprite != null)
			{
				BaseName = sprite.spriteName;
			}
			else if (texture != null && texture.mainTexture != null)
			{
				BaseName = texture.mainTexture.name;
			}
		}
		if (string.IsNullOrEmpty(BaseName))
		{
			return;
		}

		string localizedName = (language == LanguageCode.EN || language == LanguageCode.N) ? BaseName : BaseName + "_" + language;

		if (sprite != null)
		{
			sprite.spriteName = localizedName;
		}
		else if (texture != null)
		{
			Texture localized = Resources.Load(localizedName) as Texture;
			if (localized == null && localizedName != BaseName)
			{
				GameLog.debug("LocalizedAsset: no " + localizedName + ", showing " + BaseName);
				localized = Resources.Load(BaseName) as Texture;
			}
			if (localized != null)
			{
				texture.mainTexture = localized;
			}
		}
	}
}
