/*
 * Animates a flyup icon with iTween. On Init it records its widget color and starting position,
 * rises 50 units over 0.25 s, and after a 2 s delay fades to transparent over 0.25 s. When the
 * fade finishes it destroys itself.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class FlyupIconBehavior : MonoBehaviour
{
    protected UIWidget widget;
    protected Color color;
    protected Vector3 startPos;

    public void Init()
    {
        this.widget = gameObject.GetComponent<UIWidget>();
        // Captures the color with alpha forced to 1 so the fade starts from fully opaque.
        this.color = new Color(widget.color.r, widget.color.g, widget.color.b, 1);
        this.startPos = gameObject.transform.localPosition;

        this.StartAlphaFade();
        this.StartPositionTween();
    }

    #region Fly Up Animations

    public void StartAlphaFade()
    {
        var options = new Hashtable();
        options["from"] = 1f;
        options["to"] = 0f;
        options["delay"] = 2f;
        options["time"] = 0.25f;
        options["OnUpdateTarget"] = gameObject;
        // iTween calls these callbacks by method name, so renaming the methods breaks the fade and
        // the cleanup.
        options["OnUpdate"] = "FlyupAlphaUpdate";
        options["OnCompleteTarget"] = gameObject;
        options["OnComplete"] = "FlyupAlphaCallback";
        iTween.ValueTo(gameObject, options);
    }

    protected void FlyupAlphaUpdate(float alpha)
    {
        this.color.a = alpha;
        this.widget.color = this.color;
    }

    protected void FlyupAlphaCallback()
    {
        Destroy(gameObject);
    }

    public void StartPositionTween()
    {
        var options = new Hashtable();
        options["from"] = this.startPos.y;
        options["to"] = this.startPos.y + 50f;
        options["time"] = 0.25f;
        options["OnUpdateTarget"] = gameObject;
        options["OnUpdate"] = "FlyupPositionUpdate";
        options["easetype"] = "easeOutQuad";
        iTween.ValueTo(gameObject, options);
    }

    public void FlyupPositionUpdate(float pos)
    {
        // Only y changes; x and z keep the values captured at Init.
        gameObject.transform.localPosition = new Vector3(this.startPos.x, pos, this.startPos.z);
    }

    #endregion
}
