/*
 * Turns EasyTouch gestures on this object into SendMessage calls on MessageTarget. The handlers
 * subscribe while the component is enabled, and unsubscribe on disable and on destroy. Each
 * handler ignores gestures whose picked object is some other object. A drag end compares its x
 * with the recorded drag start to choose the left or right message. Each message passes this
 * component and is skipped when the target is null or the method name is empty.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
public class DragBehavior : MonoBehaviour
{
    /// <summary>
    /// Written only by the drag-start handler and read at drag end, so a drag end with no matching
    /// start compares against (0,0) or the previous drag's start.
    /// </summary>
    protected Vector2 DragStart;
    protected Vector2 DragFinish;
    public GameObject MessageTarget;
    /// <summary>
    /// These hold method names that SendMessage looks up on MessageTarget.
    /// </summary>
    public string OnDragLeft;
    public string OnDragRight;
    public string OnClicked;
    public string OnDoubleClick;


    void OnEnable()
    {
        EasyTouch.On_DragStart += EasyTouch_On_DragStart;
        EasyTouch.On_DragEnd += EasyTouch_On_DragEnd;
        EasyTouch.On_SimpleTap += EasyTouch_On_SimpleTap;
        EasyTouch.On_DoubleTap += EasyTouch_On_DoubleTap;
    }


    void EasyTouch_On_SimpleTap(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
            if (MessageTarget != null && !string.IsNullOrEmpty(OnClicked))
                MessageTarget.SendMessage(OnClicked, this);
        }
	}

    void EasyTouch_On_DoubleTap(Gesture gesture)
    {
        if (gesture.pickObject == gameObject)
        {
            if (MessageTarget != null && !string.IsNullOrEmpty(OnDoubleClick))
                MessageTarget.SendMessage(OnDoubleClick, this);
        }
    }

    void OnDisable()
    {
        EasyTouch.On_DragStart -= EasyTouch_On_DragStart;
        EasyTouch.On_DragEnd -= EasyTouch_On_DragEnd;
        EasyTouch.On_SimpleTap -= EasyTouch_On_SimpleTap;
        EasyTouch.On_DoubleTap -= EasyTouch_On_DoubleTap;
    }

    void OnDestroy()
    {
        // Removing a handler that is already detached leaves a C# event unchanged, so repeating
        // this after OnDisable is harmless.
        EasyTouch.On_DragStart -= EasyTouch_On_DragStart;
        EasyTouch.On_DragEnd -= EasyTouch_On_DragEnd;
        EasyTouch.On_SimpleTap -= EasyTouch_On_SimpleTap;
        EasyTouch.On_DoubleTap -= EasyTouch_On_DoubleTap;
    }

    /// <summary>
    /// This is attached to On_DragStart, so DragStart holds the position where the drag began.
    /// </summary>
    void EasyTouch_On_DragStart(Gesture gesture)
    {
        if (gesture.pickObject == gameObject)
        {
            DragStart = gesture.position;
        }
    }

    void EasyTouch_On_DragEnd(Gesture gesture)
    {
        if (gesture.pickObject == gameObject)
        {
            DragFinish = gesture.position;

            // Only horizontal movement counts. For example, a start x of 300 and a finish x of 120
            // sends OnDragLeft, and an equal x sends nothing.
            if (DragFinish.x < DragStart.x)//L
            {
                if (MessageTarget != null && !string.IsNullOrEmpty(OnDragLeft))
                    MessageTarget.SendMessage(OnDragLeft, this);
            }
            else if (DragFinish.x > DragStart.x)//R
            {
                if (MessageTarget != null && !string.IsNullOrEmpty(OnDragRight))
                    MessageTarget.SendMessage(OnDragRight, this);
            }
        }
    }
}
