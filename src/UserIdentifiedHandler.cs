/// <summary>
/// Raised once the player's account has been identified with the server.
/// </summary>
public delegate void UserIdentifiedHandler();
