/*
 * Spawns short-lived icon sprites for grants that appear at a start object, animate, fade out and
 * then notify a callback target. The static spawners create a host GameObject with this component
 * and call ArcInit, or a caller uses Init; both store the grant, points and callback in fields and
 * fetch the grant's icon asynchronously. When the icon arrives it is parented to the start point,
 * made transparent and driven by chained iTween value tweens: a straight rise or a sideways
 * bounce, then either a move to the end point with a fade, or a fade alone. When the fade
 * completes, the callback message is sent and the icons and host are destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/**
 *  Base class for all doobers.
**/
public class DooberBehavior : MonoBehaviour
{

    /// <summary>
    /// Icon objects loaded for this instance. Only the icon-fetch callbacks fill it, and every
    /// update handler and the outro iterate over it.
    /// </summary>
    protected List<GameObject> doobers = new List<GameObject>();
    protected Grant grant;
    protected GameObject startPoint;
    protected GameObject endPoint;
    protected GameObject callbackTarget;
    protected string callbackMessage;
    /// <summary>
    /// Seconds to wait, then seconds to run, for the closing move and fade. flyToHud and
    /// fadeOutAlpha share both values, so the move and the fade run in step.
    /// </summary>
    protected float endAnimationDelay = 0.3f;
    protected float endAnimationDuration = 0.15f;
    /// <summary>
    /// Horizontal sign of the bounce and the end value of the bounce tween. Spawn passes 1 and
    /// MultiSpawn passes 1 or -1.
    /// </summary>
    protected float direction;
    /// <summary>
    /// Seconds between the icon finishing loading and the start of the intro tween or the bounce.
    /// </summary>
    protected float delay;
    /// <summary>
    /// Multipliers that turn the bounce path into local units: x sets the sideways travel and y the
    /// bounce height. ArcInit randomizes both.
    /// </summary>
    protected Vector2 scale;

    /**
     *  Static-factory method for creating new DooberBehavior instances.
     *  @param startPoint: Location to start the entity coming out of.
     *  @param callbackTarget: Target to message after the doobers have completed their animation.
     *  @param callbackMessage: Name of the function to call after the doobers have completed their animation.
    **/
    public static DooberBehavior Spawn(Grant a_grant, GameObject a_startPoint, GameObject a_callbackTarget, string a_callbackMessage, float a_delay)
    {
        return Spawn(a_grant, a_startPoint, null, a_callbackTarget, a_callbackMessage, a_delay);
    }

    public static DooberBehavior Spawn(Grant a_grant, GameObject a_startPoint, GameObject a_endPoint, GameObject a_callbackTarget, string a_callbackMessage, float a_delay)
    {
        GameObject go = new GameObject();
        DooberBehavior dooberBehavior = go.AddComponent<DooberBehavior>();
        // Passes a direction of 1, so doobers from this overload always bounce toward positive x.
        dooberBehavior.ArcInit(a_grant, a_startPoint, a_callbackTarget, a_callbackMessage, 1, a_delay);

        return go.GetComponent<DooberBehavior>();
    }

    public static void MultiSpawn(List<Grant> a_grants, List<GameObject> a_startPoints, GameObject a_callbackTarget, string a_callbackMessage, float a_delay)
    {
        // Only grants whose entity template has a non-empty default icon get doobers. The rest are
        // dropped before the delay slots are counted.
        List<Grant> grantsWithIcons = new List<Grant>();

        foreach (Grant g in a_grants)
        {
            GameObject gobj = ServiceLocator.EntityTemplates.getEntityTemplateByName(g.EntityTemplateId, false);
            IconComponent ic = gobj.GetComponent<IconComponent>();
            if (!String.IsNullOrEmpty(ic.Default))
            {
                grantsWithIcons.Add(g);
            }
        }

        // list for randomizing the order of the items. Avoids looking staggered each loop.
        List<KeyValuePair<int, float>> randomList = new List<KeyValuePair<int, float>>();

        for (int i = 0; i < (a_startPoints.Count * grantsWithIcons.Count); ++i)
            randomList.Add(new KeyValuePair<int, float>(i, UnityEngine.Random.value));

        // Sorting by the random values leaves the indices 0 to N-1 in shuffled order, where N is
        // start points times icon grants. With 2 points and 3 grants, the six doobers get delays
        // of 0 to 5 times a_delay in random order.
        randomList.Sort((a, b) => a.Value.CompareTo(b.Value));

        int counter = 0;
        for (int i = 0; i < a_startPoints.Count; i++)
        {
            GameObject startPoint = a_startPoints[i];
            // Each start point picks a random first side, and the side then alternates per grant
            // so neighbouring icons split left and right.
            float direction = UnityEngine.Random.value > 0.5 ? 1 : -1;

            foreach (Grant grant in grantsWithIcons)
            {
                GameObject go = new GameObject();
                DooberBehavior doober = go.AddComponent<DooberBehavior>();
                doober.ArcInit(grant, startPoint, a_callbackTarget, a_callbackMessage, direction, randomList[counter].Key * a_delay);
                direction = -direction;
                ++counter;

                // Only the first doober created receives the callback target and message, so the
                // batch sends the callback once, when that doober's outro ends.
                a_callbackTarget = null;
                a_callbackMessage = string.Empty;
            }
        }

    }

    protected void startAnimation()
    {
        // This is the Init path: the icon rises straight up from the start point.
        GameObject gobj = ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.EntityTemplateId, false);

        ServiceLocator.ResourceCache.FetchIconComponentAsset(gobj.GetComponent<IconComponent>().Default, gameObject, delegate(GameObject doober)
        {
            // Parenting to the start point makes localPosition relative to it and keeps the icon
            // outside the host's hierarchy, which is why the outro destroys icons one by one.
            doober.transform.parent = startPoint.transform;
			
			Color spriteColor = doober.GetComponent<tk2dSprite>().color;
            Color newSpriteColor = new Color(spriteColor.r, spriteColor.g, spriteColor.b, 0f);
            doober.GetComponent<tk2dSprite>().color = newSpriteColor;
			
			
            doober.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
            doobers.Add(doober);

            Hashtable ht = new Hashtable();
            ht.Add("from", 0.0f);
            ht.Add("to", 1.0f);
            ht.Add("delay", delay);
            ht.Add("time", 0.25f);
            ht.Add("easeType", "spring");
            ht.Add("OnUpdate", "onIntroUpdate");
            // With no end point, the intro completes straight into the fade.
            ht.Add("oncomplete", endPoint != null ? "flyToHud" : "fadeOutAlpha");

            iTween.ValueTo(gameObject, ht);
        });
    }

    protected void startArcAnimation()
    {
        GameObject gobj = ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.EntityTemplateId, false);

        ServiceLocator.ResourceCache.FetchIconComponentAsset(gobj.GetComponent<IconComponent>().Default, gameObject, delegate(GameObject doober)
        {
            doober.transform.parent = startPoint.transform;

 			// Switches the icon to the sprite with the same name plus "_S". The current id is
 			// passed as the fallback, so the original sprite stays if no such variant exists.
 			tk2dSpriteCollectionData collectionData = doober.GetComponent<tk2dSprite>().Collection;
			tk2dSprite sprite = doober.GetComponent<tk2dSprite>();
			
			string spriteName = collectionData.spriteDefinitions[sprite.spriteId].name + "_S";
			
			doober.GetComponent<tk2dSprite>().SetSprite(collectionData.GetSpriteIdByName(spriteName, sprite.spriteId));
			
            // The icon starts shrunk, fully transparent and at z -10, the depth every update
            // handler writes. onBounceUpdate makes it opaque on its first update.
            doober.GetComponent<tk2dSprite>().scale = 0.7f * Vector3.one;
            Color spriteColor = doober.GetComponent<tk2dSprite>().color;
            Color newSpriteColor = new Color(spriteColor.r, spriteColor.g, spriteColor.b, 0f);
            doober.GetComponent<tk2dSprite>().color = newSpriteColor;
            doober.transform.localPosition = -10.0f * Vector3.forward;
            doobers.Add(doober);
			
			// The bounce delay counts from the moment the icon has loaded, not from spawning.
			this.SetTimeout(delay, beginDooberBounce);
        });
    }

    protected void onIntroUpdate(float val)
    {
        // Peak rise in local units. val runs from 0 to 1 with spring easing, so the icon
        // overshoots and settles 750 above the start point.
        float distance = 750.0f;

        foreach (GameObject g in doobers)
        {
            Color spriteColor = g.GetComponent<tk2dSprite>().color;
            Color newSpriteColor = new Color(spriteColor.r, spriteColor.g, spriteColor.b, val);

            // Spring easing swings back after the overshoot, so alpha is only ever raised during
            // the intro.
            if (newSpriteColor.a > spriteColor.a)
                g.GetComponent<tk2dSprite>().color = newSpriteColor;

            g.transform.localPosition = new Vector3(0.0f, val * distance, -10.0f);
        }
    }

    public void beginDooberBounce()
    {
        Hashtable ht = new Hashtable();
        ht.Add("from", 0.0f);
        ht.Add("to", direction);
        ht.Add("time", 0.7f);
        ht.Add("easeType", "linear");
        ht.Add("OnUpdate", "onBounceUpdate");
        // ArcInit takes endPoint from determineEndPoint, which returns null, so on the arc path
        // this completion calls fadeOutAlpha.
        ht.Add("oncomplete", endPoint != null ? "flyToHud" : "fadeOutAlpha");

        iTween.ValueTo(gameObject, ht);
    }

    protected void onBounceUpdate(float t)
    {

        foreach (GameObject g in doobers)
        {
            float absT = Math.Abs(t);
            Color spriteColor = g.GetComponent<tk2dSprite>().color;
            // Alpha is the larger of 12·|t| and 1, so the icon is fully opaque from the first
            // update onward.
            Color newSpriteColor = new Color(spriteColor.r, spriteColor.g, spriteColor.b, (float)Math.Max((absT * 12.0f), 1.0f));
            g.GetComponent<tk2dSprite>().color = newSpriteColor;

            float n = 2.5f * 2.6f; // total number of bounces
            float dampening = 2.0f; // ping pong amount between bounces
            float x = t;
            // Height is |sin(6.5|t|)| damped by (2|t|+1)². It touches zero at |t| ≈ 0.483 and is
            // forced to 0 once |t| reaches 2π/6.5 ≈ 0.967, which gives two arcs. At t = 0.24,
            // sin(1.56) ≈ 1 divided by 1.48² ≈ 2.19 gives y ≈ 0.456, about 548 units when scale.y
            // is 1200.
            float y = absT < (dampening * Math.PI / n) ? (float)(Math.Abs(Math.Sin(n * absT)) / Math.Pow(2 * absT + 1, 2)) : 0;
            // x follows t linearly and ends scale.x units out on the chosen side.
            g.transform.localPosition = new Vector3(x * scale.x, y * scale.y, -10.0f);
        }

    }

    protected void flyToHud()
    {
        Hashtable ht = new Hashtable();
        ht.Add("time", endAnimationDuration);
        ht.Add("delay", endAnimationDelay);
        ht.Add("islocal", false);
        // Targets the end point's world position with islocal false, because the icons are local
        // to the start point, not to the end point.
        ht.Add("position", endPoint.transform.position);
        ht.Add("easeType", "linear");

        foreach (GameObject g in doobers)
            iTween.MoveTo(g, ht);

        // The fade runs alongside the move, and the fade's completion, not the move's, ends the
        // doober.
        fadeOutAlpha();
    }

    protected void fadeOutAlpha()
    {
        Hashtable ht = new Hashtable();
        ht.Add("from", 1.0f);
        ht.Add("to", 0.0f);
        ht.Add("delay", endAnimationDelay);
        ht.Add("time", endAnimationDuration);
        ht.Add("OnUpdate", "onFadeAlpha");
        ht.Add("oncomplete", "dooberOutroAnimFinished");

        iTween.ValueTo(gameObject, ht);
    }

    protected void onFadeAlpha(float val)
    {
        foreach (GameObject g in doobers)
        {
            Color spriteColor = g.GetComponent<tk2dSprite>().color;
            Color newSpriteColor = new Color(spriteColor.r, spriteColor.g, spriteColor.b, val);
            g.GetComponent<tk2dSprite>().color = newSpriteColor;
        }
    }

    protected void dooberOutroAnimFinished()
    {
        // The callback is sent before the icons and host are destroyed.
        if (callbackTarget != null && callbackMessage != null)
        {
            callbackTarget.SendMessage(callbackMessage);
        }

        // The icons are children of the start point rather than of this host, so destroying the
        // host alone would leave them behind.
        foreach (GameObject d in doobers)
        {
            d.SetActive(false);
            Destroy(d);
        }

        Destroy(gameObject);
    }

    protected GameObject determineEndPoint(Grant a_grant)
    {
        GameObject arrivalPoint = null;
        // This returns null in every case, so ArcInit always leaves endPoint null.
        return arrivalPoint;
    }

    /// <summary>
    /// This is the straight-rise path, and it keeps a passed end point, so the intro completes with
    /// flyToHud when one is given.
    /// </summary>
    public void Init(Grant a_grant, GameObject a_startPoint, GameObject a_endPoint, GameObject a_callbackTarget, string a_callbackMessage, float a_delay)
    {
        grant = a_grant;
        startPoint = a_startPoint;
        endPoint = a_endPoint == null ? determineEndPoint(grant) : a_endPoint;
        callbackTarget = a_callbackTarget;
        callbackMessage = a_callbackMessage;
        delay = a_delay;

        startAnimation();
    }

    public void ArcInit(Grant a_grant, GameObject a_startPoint, GameObject a_callbackTarget, string a_callbackMessage, float a_direction, float a_delay)
    {
        grant = a_grant;
        startPoint = a_startPoint;
        endPoint = determineEndPoint(grant);
        callbackTarget = a_callbackTarget;
        callbackMessage = a_callbackMessage;
        direction = a_direction;
        delay = a_delay;

        // Integer Random.Range excludes its maximum, so scale.x falls in 200–399 and scale.y in
        // 1200–1499.
        scale = new Vector2(UnityEngine.Random.Range(200, 400), UnityEngine.Random.Range(1200, 1500));
        startArcAnimation();
    }
}
