/// <summary>
/// Run once when a popup is cleaned up after closing.
/// </summary>
public delegate void OnCleanupCallback();
