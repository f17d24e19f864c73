/// <summary>
/// Run when a sigil shape in the guild sigil picker is clicked.
/// </summary>
public delegate void GuildSigilItemClickHandler(GuildSigilSelectItem item);
