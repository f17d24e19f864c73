/// <summary>
/// Run when a colour in the guild colour picker is clicked.
/// </summary>
public delegate void GuildColorItemClickHandler(GuildColorSelectItem item);
