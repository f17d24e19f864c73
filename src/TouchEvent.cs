/*
 * Detects taps on a GameObject: while enabled, it listens to EasyTouch gestures. A simple tap
 * whose picked object is this GameObject sets showPopUp.
 */
using UnityEngine;

public class TouchEvent : MonoBehaviour
{
    public bool showPopUp = false;

    void OnEnable()
    {
        EasyTouch.On_TouchDown += On_TouchDown;
        EasyTouch.On_TouchUp += On_TouchUp;
        EasyTouch.On_SimpleTap += On_TouchStart;
    }

    void Start()
    {
        GameLog.info("starting touch event", "TouchEvent");
    }

    /// <summary>
    /// Handlers are removed on both disable and destroy so the static events stop calling this
    /// component. Removing a handler that is already gone does nothing.
    /// </summary>
    void OnDisable()
    {
        UnsubscribeEvent();
    }

    void OnDestroy()
    {
        UnsubscribeEvent();
    }

    void UnsubscribeEvent()
    {
        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;
        EasyTouch.On_SimpleTap -= On_TouchStart;
        
    }

    //tap event
    public void On_TouchStart(Gesture gesture)
    {
        GameLog.info("CHECKING TOUCH", "TouchEvent");
        Debug.Log(gesture.pickObject);
        Debug.Log(gameObject);

        if (gesture.pickObject == this.gameObject)
        {
            GameLog.info("I was touched: " + this.gameObject.name, "TouchEvent");
            showPopUp = true;
        }
    }

    //touchdown event
    public void On_TouchDown(Gesture gesture)
    {
        //do nothing here
    }

    //touchup event
    public void On_TouchUp(Gesture gesture)
    {
        //do nothing here
    }

    void OnGUI()
    {

    }

    /// <summary>
    /// Draws a fixed label and an OK button; pressing the button clears showPopUp.
    /// </summary>
    private void ShowGUI(int windowID)
    {
        GUI.Label(new Rect(65, 40, 200, 30), "A MESSAGE GOES HERE");

        if (GUI.Button(new Rect(150, 150, 75, 30), "OK"))
        {
            showPopUp = false;
        }

    }
}
