/*
 * Holds an empty Prime31 listener class with only a parameterless constructor.
 */
namespace Prime31
{
	public class GameCenterEventListener
	{
		public GameCenterEventListener()
		{
		}
	}
}
