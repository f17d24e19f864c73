/// <summary>
/// Raised once the player's game state has been loaded.
/// </summary>
public delegate void GameStateLoaded();
