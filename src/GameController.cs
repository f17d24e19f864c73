/// <summary>
/// Holds UIState, the type the map interactions alias (using UIState = GameController.UIState);
/// no code names a state of it, so it has no values.
/// </summary>
public class GameController
{
	public enum UIState
	{
	}
}
