/// <summary>
/// Raised by a character rig when a pass of the named animation ends.
/// </summary>
public delegate void AnimationCompleteHandler(string animationName);
