/// <summary>
/// Admin command that builds a statue on the player's map: the statue category ("00" attack,
/// "01" defense, "02" harvest, "03" bonus), its tier ("tier1".."tier3") and its kind
/// (e.g. "attackhp", "harvestcoin"). The game restarts to reload the map.
/// </summary>
public class AdminBuildStatuesTransaction : BaseTransaction
{
	public AdminBuildStatuesTransaction(string category, string tier, string kind)
		: base()
	{
		Service = "AdminService";
		Method = "BuildStatues";
		Args["category"] = category;
		Args["tier"] = tier;
		Args["kind"] = kind;
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		ServiceLocator.MainGame.Restart();
	}
}
