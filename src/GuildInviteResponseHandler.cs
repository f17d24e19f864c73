/// <summary>
/// Answer to approving a request to join the guild: the applicant and the server's result.
/// </summary>
public delegate void GuildInviteResponseHandler(GuildMember invite, string result);
