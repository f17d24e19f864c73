/// <summary>
/// Run with the id of the taunt picked in TauntPopup.
/// </summary>
public delegate void OnTauntSelected(string tauntId);
