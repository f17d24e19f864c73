/// <summary>
/// A popup whose label is typed out by PopupBehavior's typewriter.
/// </summary>
public interface ITypewriterInterface
{
	UILabel TypewriterLabel { get; }

	string TypewriterText { get; }
}
