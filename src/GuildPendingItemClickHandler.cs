/// <summary>
/// Run when a pending join request (or its ignore button) is clicked.
/// </summary>
public delegate void GuildPendingItemClickHandler(GuildPendingInviteItem item);
