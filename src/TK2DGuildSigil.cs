/*
 * Builds a guild sigil from the TK2DGuildSigil prefab and attaches it under a given root object.
 * The guild digest, guild, player social and guild member overloads read the shape, background
 * color and foreground color from their source and forward them to the string overload. That
 * overload replaces any missing or unlisted value, loads the shape asset into the banner root,
 * tints the edge, background and shape, and records the values it actually used on the component.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TK2DGuildSigil
///
/// A generated Guild Sigil thingy.
/// </summary>
public class TK2DGuildSigil: MonoBehaviour
{
    #region Properties

    /// <summary>
    /// Takes the background color; EdgeSprite and the loaded shape asset both take the foreground
    /// color.
    /// </summary>
    public tk2dSprite BackgroundSprite;
    public tk2dSprite EdgeSprite;
    public GameObject BannerRootGO;

    // State info needed for profile stuffs
    public string Shape;         
    public string BackgroundColor;
    public string ForegroundColor;

    #endregion

    #region Static Initializers

    /// <summary>
    /// Render
    /// </summary>
    public static TK2DGuildSigil Render(GameObject root, GuildDigest digest, int overrideDepth = -1)
    {
        // Only reads the digest's herald fields and forwards overrideDepth unchanged.
        return Render(root, digest.Herald, digest.HeraldColorChoice, digest.HeraldForegroundColorChoice, overrideDepth);
    }

    /// <summary>
    /// Render
    /// </summary>
    public static TK2DGuildSigil Render(GameObject root, Guild guild, int overrideDepth = -1)
    {
        return Render(root, guild.Herald, guild.HeraldColorChoice, guild.HeraldForegroundColorChoice, overrideDepth);
    }

    /// <summary>
    /// Render
    /// </summary>
    public static TK2DGuildSigil Render(GameObject root, PlayerSocial socialData, int overrideDepth = -1)
    {
        return Render(root, socialData.GuildHerald, socialData.GuildHeraldBackgroundColor, socialData.GuildHeraldForegroundColor, overrideDepth);
    }

    /// <summary>
    /// Render
    /// </summary>
	public static TK2DGuildSigil Render(GameObject root, GuildMember socialData, int overrideDepth = -1)
	{
		return Render(root, socialData.GuildHerald, socialData.GuildHeraldBackgroundColor, socialData.GuildHeraldForegroundColor, overrideDepth);
	}

    /// <summary>
    /// Render
    /// </summary>
    public static TK2DGuildSigil Render(GameObject root, string shape, string backgroundColor, string foregroundColor, int overrideDepth = -1)
    {
        // These three tuning lists hold the allowed values, and each input is checked against its
        // own list by exact string match.
        List<string> shapeOptions = MasterTuningComponent.Instance.SigilOptions;
        List<string> backgroundOptions = MasterTuningComponent.Instance.SigilBackgroundColorOptions;
        List<string> foregroundOptions = MasterTuningComponent.Instance.SigilForegroundOptions;

        // Bail out with something sane
        if (string.IsNullOrEmpty(shape) || !shapeOptions.Contains(shape))
        {
            // An empty or unlisted shape is swapped for a random allowed one, so the same bad
            // input can give a different sigil on each call.
            shape = shapeOptions.RandomElement();
        }

        if(string.IsNullOrEmpty(backgroundColor) || !backgroundOptions.Contains(backgroundColor))
        {
            backgroundColor = backgroundOptions.RandomElement();
        }

        if(string.IsNullOrEmpty(foregroundColor) || !foregroundOptions.Contains(foregroundColor))
        {
			// Unlike shape and background, an invalid foreground falls back to this fixed hex
			// string rather than a random option.
			foregroundColor = "F1F1F1";
		}

        // Instantiate the blank banner set up
        GameObject sigilPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("TK2DGuildSigil");
        TK2DGuildSigil sigil = sigilPrefab.GetComponent<TK2DGuildSigil>();

        // Actually load the banner contents shape asset and set it up.
        ServiceLocator.ResourceCache.Create(shape, sigil.BannerRootGO, (asset) => {
            
            // A null asset leaves the banner root without a shape, but the edge and background are
            // still tinted below.
            if(asset != null)
            {
                sigil.BannerRootGO.AddChild(asset);
                asset.transform.localPosition  = Vector3.zero;
                asset.transform.localScale = Vector3.one;
                asset.GetComponent<tk2dSprite>().color = Util.HexToColor(foregroundColor);
            }
        
        }, true);

		sigil.EdgeSprite.color = Util.HexToColor(foregroundColor);
        sigil.BackgroundSprite.color = Util.HexToColor(backgroundColor);

		root.AddChild(sigilPrefab);

        // Cache for future rendering
        sigil.Shape = shape;         
        // These hold the validated values rather than the caller's, so reading them back shows
        // what was actually drawn.
        sigil.BackgroundColor = backgroundColor;
        sigil.ForegroundColor = foregroundColor;

	sigilPrefab.transform.localPosition = new Vector3(0, 14, -5); // makes the sigil appear to the center
        sigilPrefab.transform.localScale = Vector3.one;

        return sigil;
    }

    #endregion
}
