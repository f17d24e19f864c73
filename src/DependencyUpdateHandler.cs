/// <summary>
/// Reports a DependencyExecutor's progress (0 to 1) and the friendly name of the action now
/// running.
/// </summary>
public delegate void DependencyUpdateHandler(double progress, string currentlyActive);
