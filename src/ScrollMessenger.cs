using UnityEngine;

/// <summary>
/// Forwards EasyTouch drags and taps on this object to MessageTarget by name, but only while
/// MessageTarget is active.
/// </summary>
public class ScrollMessenger: MonoBehaviour 
{
	public GameObject MessageTarget;
	/// <summary>
	/// These names are the methods MessageTarget must define; SendMessage looks them up at runtime,
	/// so renaming one breaks its forwarding silently.
	/// </summary>
	private const string OnDrag           = "OnScrollDrag";
	private const string OnDragStart      = "OnScrollDragStart";
	private const string OnDragEnd        = "OnScrollDragEnd";
	private const string OnSimpleTap      = "OnScrollClicked";
	private const string OnDoubleTap      = "OnScrollDoubleClicked";
	
	void OnEnable()
	{
		// Added on each enable, as OnDisable removes them.
		EasyTouch.On_Drag += EasyTouch_On_Drag;
		EasyTouch.On_DragStart += EasyTouch_On_DragStart;
		EasyTouch.On_DragEnd += EasyTouch_On_DragEnd;
		EasyTouch.On_SimpleTap += EasyTouch_On_SimpleTap;
		EasyTouch.On_DoubleTap += EasyTouch_On_DoubleTap;
	}
	
	/// <summary>
	/// Unsubscribing here stops the static EasyTouch events from calling into a disabled or
	/// destroyed component.
	/// </summary>
	void OnDisable()
	{
		EasyTouch.On_Drag -= EasyTouch_On_Drag;
		EasyTouch.On_DragStart -= EasyTouch_On_DragStart;
		EasyTouch.On_DragEnd -= EasyTouch_On_DragEnd;
		EasyTouch.On_SimpleTap -= EasyTouch_On_SimpleTap;
		EasyTouch.On_DoubleTap -= EasyTouch_On_DoubleTap;
	}

	void EasyTouch_On_Drag(Gesture gesture)
	{
		// check to make sure they're dragging the slider, and not some other control like the rewards button
		if (gesture.pickObject != this.gameObject)
			return;

		// at least make sure that scrolled screen is visible before sending out the message
		if (MessageTarget != null && !MessageTarget.activeSelf)
			return;

		// The active check above lets a null target through, so this branch is the only place a
		// missing target is reported.
		if( MessageTarget == null )
		{
			GameLog.error( "ScrollSlider does not have a valid MessageTarget!" );
		}
		else if( string.IsNullOrEmpty( OnDrag ) )
		{
			GameLog.error( "ScrollSlider OnDrag was not set in the inspector!" );
		}
		else
		{
            // SendMessage without options expects a receiver and logs an error if MessageTarget
            // has no OnScrollDrag method.
            MessageTarget.SendMessage(OnDrag, gesture);
		}
	}
	
	void EasyTouch_On_DragStart(Gesture gesture)
	{
		// check to make sure they're dragging the slider, and not some other control like the rewards button
		if (gesture.pickObject != this.gameObject)
			return;

		// at least make sure that scrolled screen is visible before sending out the message
		if (MessageTarget != null && !MessageTarget.activeSelf)
			return;

		if( MessageTarget == null )
		{
			GameLog.error( "ScrollSlider does not have a valid MessageTarget!" );
		}
		else if( string.IsNullOrEmpty( OnDragStart ) )
		{
			GameLog.error( "ScrollSlider OnDragStart was not set in the inspector!" );
		}
		else
		{
            MessageTarget.SendMessage(OnDragStart, gesture);
		}
	}	
	
	void EasyTouch_On_DragEnd(Gesture gesture)
	{
		// check to make sure they're dragging the slider, and not some other control like the rewards button
		if (gesture.pickObject != this.gameObject)
			return;

		// at least make sure that scrolled screen is visible before sending out the message
		if (MessageTarget != null && !MessageTarget.activeSelf)
			return;

		if( MessageTarget == null )
		{
			GameLog.error( "ScrollSlider does not have a valid MessageTarget!" );
		}
		else if( string.IsNullOrEmpty( OnDragEnd ) )
		{
			GameLog.error( "ScrollSlider OnDragEnd was not set in the inspector!" );
		}
		else
		{
            MessageTarget.SendMessage(OnDragEnd, gesture);
		}
	}
	
	/// <summary>
	/// Single taps are forwarded as OnScrollClicked.
	/// </summary>
	void EasyTouch_On_SimpleTap( Gesture gesture )
	{
		// Taps on other controls are ignored, as with drags.
		if (gesture.pickObject != this.gameObject)
			return;
		
		// at least make sure that scrolled screen is visible before sending out the message
		if (MessageTarget != null && !MessageTarget.activeSelf)
			return;  

		if( MessageTarget == null )
		{
			GameLog.error( "ScrollSlider has a null MessageTarget!" );
		}
		else if( string.IsNullOrEmpty( OnDoubleTap ) )
		{
			GameLog.error( "ScrollSlider OnSimpleTap was not set in the inspector!" );
		}
		else
		{
            MessageTarget.SendMessage(OnSimpleTap, gesture);
		}		
	}
	
	/// <summary>
	/// Double taps are forwarded as OnScrollDoubleClicked.
	/// </summary>
	void EasyTouch_On_DoubleTap( Gesture gesture )
	{
		if (gesture.pickObject != this.gameObject)
			return;
		
		// at least make sure that scrolled screen is visible before sending out the message
		if (MessageTarget != null && !MessageTarget.activeSelf)
			return;  

		if( MessageTarget == null )
		{
			GameLog.error( "ScrollSlider has a null MessageTarget!" );
		}
		else if( string.IsNullOrEmpty( OnDoubleTap ) )
		{
			GameLog.error( "ScrollSlider OnDoubleTap was not set in the inspector!" );
		}
		else
		{
			MessageTarget.SendMessage(OnDoubleTap, gesture);
		}		
	}
}
