
/// <summary>
/// Grant handler class with the shared static Grant(Grant) shape; none of its methods contain
/// statements.
/// </summary>
public class AllGuildGrant
{
	public AllGuildGrant()
	{
	}

	public static void Grant( Grant grant )
	{

	}

	private static void DebugPrintResourceGrantBefore( Grant grant )
	{
	}

	private static void DebugPrintResourceGrantAfter( Grant grant )
	{
	}
}
