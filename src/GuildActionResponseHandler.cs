/// <summary>
/// Answer to a promote, demote or kick request: the member acted on and the server's result.
/// </summary>
public delegate void GuildActionResponseHandler(GuildMember member, string result);
