/// <summary>
/// Receives a composite bundle once all of its parts have loaded.
/// </summary>
public delegate void BundleLoaded(CompositeBundle bundle);
