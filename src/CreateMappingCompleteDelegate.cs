/// <summary>
/// Receives the user id of the created account mapping (empty on failure, "_user_exists_" when
/// the mapping was already taken).
/// </summary>
public delegate void CreateMappingCompleteDelegate(string userId);
