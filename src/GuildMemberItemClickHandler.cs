/// <summary>
/// Run when a guild member row is clicked.
/// </summary>
public delegate void GuildMemberItemClickHandler(GuildMember member);
