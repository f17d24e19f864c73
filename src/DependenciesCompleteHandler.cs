/// <summary>
/// Raised by a DependencyExecutor once every action it was given has completed.
/// </summary>
public delegate void DependenciesCompleteHandler();
