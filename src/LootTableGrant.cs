/// <summary>
/// Grant handler with the shared static Grant(Grant) shape; its body contains no statements.
/// </summary>
public class LootTableGrant
{
	public LootTableGrant()
	{
	}

	public static void Grant( Grant grant )
	{
	}
}
