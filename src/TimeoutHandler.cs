/// <summary>
/// Run when a timer set with SetTimeout (or a similar wait) runs out.
/// </summary>
public delegate void TimeoutHandler();
