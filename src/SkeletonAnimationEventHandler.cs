/// <summary>
/// A named event raised by a character rig's animation.
/// </summary>
public delegate void SkeletonAnimationEventHandler(string name, JuiceboxCharacterController controller);
