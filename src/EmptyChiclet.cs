/*
 * Provides a placeholder chiclet with a background, border, label and an optional icon loaded from
 * a resource name. Depths are layered from one base value, and SetIcon swaps the icon
 * asynchronously and fires a one-shot callback once the new icon is in place.
 */
using UnityEngine;

public class EmptyChiclet : MonoBehaviour
{
    public static Color DEFAULT_BACKGROUND_COLOR = new Color(135f / 255f, 204f / 255f, 1f);

    // references
    public TimeoutHandler OnLoadedCallback;
    public UISprite Background;
    public UISprite Border;
    public UILabel Label;
    public GameObject Icon;

    // properties
    public string EntityId;
    public string EntityTemplateId;

    private void Awake()
    {
        // Uses HeroChiclet's default color, not the field declared on this class.
        SetBackground(HeroChiclet.DEFAULT_BACKGROUND_COLOR);
    }

    public void Destroy()
    {
        gameObject.DestroyAllChildren();
        Destroy(gameObject);
    }

    /// <summary>
    /// Layers from the given depth: background at depth, border and icon one above, label two
    /// above.
    /// </summary>
    public void UpdateDepth(int depth)
    {
        Background.depth = depth;
        Border.depth = depth + 1;

        if (Icon != null)
        {
            Icon.GetComponent<UIWidget>().depth = depth + 1;
        }

        Label.depth = depth + 2;
    }

    /// <summary>
    /// The old icon is destroyed at once, but the new one arrives later through the load callback,
    /// so Icon can briefly refer to a destroyed object.
    /// </summary>
    public void SetIcon(string icon, int margin = -15)
    {
        if (Icon != null)
        {
            Destroy(Icon);
        }

        ServiceLocator.ResourceCache.Create(icon, gameObject, delegate(GameObject go)
        {
            gameObject.AddChild(go);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            Icon = go;

            UIWidget iconWidget = go.GetComponent<UIWidget>();
            iconWidget.MakePixelPerfect();
            iconWidget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            // Width is the background width plus margin; the default -15 turns a 100-wide
            // background into an 85-wide icon, with height following the aspect ratio.
            iconWidget.width = Background.width + margin;
            iconWidget.depth = Background.depth + 1;
            if (OnLoadedCallback != null)
            {
                // Cleared before the call so the callback runs only once and can register a new
                // one for a later load.
                TimeoutHandler oldCallback = OnLoadedCallback;
                OnLoadedCallback = null;
                oldCallback();
            }
        }, false);

    }

    public void SetText(string text)
    {
        Label.text = text;
    }

    public void SetBackground(Color backgroundColor)
    {
        Background.color = backgroundColor;
    }

    public static EmptyChiclet Create()
    {
        // Returns the component from the fetched prefab; the caller parents and positions it.
        GameObject prefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("EmptyChiclet");
        return prefab.GetComponent<EmptyChiclet>();
    }
}
