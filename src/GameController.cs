/// <summary>
/// Holds the states the game's UI can be in, which the map interactions refer to.
/// </summary>
public class GameController
{
	public enum UIState
	{
		Default,
		Placement,
		Popup,
		Combat
	}
}
