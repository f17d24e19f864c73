/// <summary>
/// Receives whether the account mapping that was checked exists.
/// </summary>
public delegate void CheckMappingCompleteDelegate(bool exists);
