/// <summary>
/// Holds the type of the state the game's UI is in, which the map interactions name (UIState);
/// no state is read or set through it yet.
/// </summary>
public class GameController
{
	public enum UIState
	{
	}
}
