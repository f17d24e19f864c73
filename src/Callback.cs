/// <summary>
/// A parameterless notification, run once the work it was handed to has finished.
/// </summary>
public delegate void Callback();
