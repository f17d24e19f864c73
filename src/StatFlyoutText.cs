/*
 * Floats a stat label upward and fades it out, then destroys itself. Both tweens wait 0.45 s. The
 * move takes 1.5 s and the fade 0.8 s, so the text is invisible before the move ends.
 */
using UnityEngine;

public class StatFlyoutText : MonoBehaviour
{
    protected UIPanel panel;
    public UILabel Label;

    public void Play()
    {
        // The panel must be fetched here, because UpdateAlpha uses it on every tween step.
        panel = GetComponent<UIPanel>();

        Vector3 targetPosition = new Vector3(gameObject.transform.position.x, 
            gameObject.transform.position.y + 50f, 
            gameObject.transform.position.z);

        iTween.MoveTo(gameObject, iTween.Hash("time", 1.5f, "delay", 0.45f,
            "position", targetPosition,
            "easetype", "easeInQuint",
            "oncomplete", "finish"));

        iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "time", .8f, "delay", 0.45f,
            "onupdate", "UpdateAlpha"));
    }

    public void UpdateAlpha(float newValue)
    {
        panel.alpha = newValue;
    }

    /// <summary>
    /// Called by name as the move tween's oncomplete callback.
    /// </summary>
    public void finish()
    {
        GameObject.Destroy(this.gameObject);
    }
}
