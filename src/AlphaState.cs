/// <summary>
/// Session state of features in alpha, kept on GameState.Alpha.
/// </summary>
public class AlphaState
{
}
