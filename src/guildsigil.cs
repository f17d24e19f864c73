using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GuildSigil
///
/// A generated Guild Sigil thingy.
/// </summary>
public class GuildSigil: MonoBehaviour
{
    #region Properties

    public UISprite BackgroundSprite;
    public UISprite EdgeSprite;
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
    public static GuildSigil Render(GameObject root, GuildDigest digest, int overrideDepth = -1)
    {
        return Render(root, digest.Herald, digest.HeraldColorChoice, digest.HeraldForegroundColorChoice, overrideDepth);
    }

    /// <summary>
    /// Render
    /// </summary>
    public static GuildSigil Render(GameObject root, Guild guild, int overrideDepth = -1)
    {
        return Render(root, guild.Herald, guild.HeraldColorChoice, guild.HeraldForegroundColorChoice, overrideDepth);
    }

    /// <summary>
    /// Render
    /// </summary>
    public static GuildSigil Render(GameObject root, PlayerSocial socialData, int overrideDepth = -1)
    {
        return Render(root, socialData.GuildHerald, socialData.GuildHeraldBackgroundColor, socialData.GuildHeraldForegroundColor, overrideDepth);
    }

    /// <summary>
    /// Render
    /// </summary>
	public static GuildSigil Render(GameObject root, GuildMember socialData, int overrideDepth = -1)
	{
		return Render(root, socialData.GuildHerald, socialData.GuildHeraldBackgroundColor, socialData.GuildHeraldForegroundColor, overrideDepth);
	}

    /// <summary>
    /// Render
    /// </summary>
    public static GuildSigil Render(GameObject root, string shape, string backgroundColor, string foregroundColor, int overrideDepth = -1)
    {
        // The default depth is 5; a UIWidget on root makes it one above that widget, and a
        // positive overrideDepth takes the place of both.
        int depth = 5;
        UIWidget rootWidget = root.GetComponent<UIWidget>();
        if(rootWidget != null)
        {
            depth = rootWidget.depth + 1;
        }

        if (overrideDepth > 0) 
        {
            depth = overrideDepth;
        }

        // The allowed values come from tuning; a shape or background that is missing or not on its
        // list is swapped for a random one from that list.
        List<string> shapeOptions = MasterTuningComponent.Instance.SigilOptions;
        List<string> backgroundOptions = MasterTuningComponent.Instance.SigilBackgroundColorOptions;
        List<string> foregroundOptions = MasterTuningComponent.Instance.SigilForegroundOptions;

        // Bail out with something sane
        if (string.IsNullOrEmpty(shape) || !shapeOptions.Contains(shape))
        {
            shape = shapeOptions.RandomElement();
        }

        if(string.IsNullOrEmpty(backgroundColor) || !backgroundOptions.Contains(backgroundColor))
        {
            backgroundColor = backgroundOptions.RandomElement();
        }

        if(string.IsNullOrEmpty(foregroundColor) || !foregroundOptions.Contains(foregroundColor))
        {
			// An unknown foreground colour falls back to the fixed hex value "F1F1F1" and is not
			// chosen at random.
			foregroundColor = "F1F1F1";
		}

        // Instantiate the blank banner set up
        GameObject sigilPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildSigil");
        GuildSigil sigil = sigilPrefab.GetComponent<GuildSigil>();

        // Fix the depth
        sigil.BackgroundSprite.depth = depth;
        // Layering from bottom to top is background at depth, edge at depth+1, and the loaded
        // shape at depth+2.
        sigil.EdgeSprite.depth = depth+1;

        // Actually load the banner contents shape asset and set it up.
        ServiceLocator.ResourceCache.Create(shape, sigil.BannerRootGO, (asset) => {
            
            if(asset != null)
            {
                sigil.BannerRootGO.AddChild(asset);
                asset.transform.localPosition  = Vector3.zero;
                asset.transform.localScale = Vector3.one;
                asset.GetComponent<UIWidget>().depth = depth + 2; //set the sigil depth above the edge
                asset.GetComponent<UIWidget>().color = Util.HexToColor(foregroundColor); //set and apply the sigil color hex value (foreground color)
            }
        
        },false);//the fourth bool param refers to a specific tk2dSprite component on element guildsigil Sigil.prefab and isn't needed for this method - set default false

		sigil.EdgeSprite.color = Util.HexToColor(foregroundColor); //set and apply the sigil edge border color hex value (foreground color)
        sigil.BackgroundSprite.color = Util.HexToColor(backgroundColor); //set and apply the sigil background color hex value

		root.AddChild(sigilPrefab);

        // Cache for future rendering
        sigil.Shape = shape;         
        sigil.BackgroundColor = backgroundColor;
        sigil.ForegroundColor = foregroundColor;

        sigilPrefab.transform.localPosition = Vector3.zero;
        sigilPrefab.transform.localScale = Vector3.one;
        // The sigil's root widget is set to depth+1, the same depth as the edge.
        sigilPrefab.GetComponent<UIWidget>().depth = depth+1;

        return sigil;
    }

    #endregion
}
