/// <summary>
/// Answer to a guild map unlock request: the server's result.
/// </summary>
public delegate void GuildMapUnlockResponseHandler(string result);
