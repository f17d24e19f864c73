/// <summary>
/// Run once when a popup starts to close.
/// </summary>
public delegate void OnCloseCallback();
