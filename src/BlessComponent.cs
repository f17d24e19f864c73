using System.Collections.Generic;

/// <summary>
/// A building (a statue) the player can bless: the "Bless" requirements are the price and
/// BlessDuration (seconds) how long the blessing lasts.
/// </summary>
public class BlessComponent : BaseComponent
{
	public double BlessDuration;
	public RequirementCollection Requirements;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		Requirements = ReadRequirements(componentData);

		base.InitializeComponent(entityName, componentData);
	}

	/// <summary>
	/// Pays the "Bless" requirements, starts the blessing now (server seconds) and tells the
	/// server.
	/// </summary>
	public void BeginBless(EntityPersistentData data)
	{
		Requirements.Process("Bless");

		data.Blessing.BlessBeginTime = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;

		BlessFixtureTransaction transaction = new BlessFixtureTransaction(data.EntityId);
		transaction.queue();
	}
}
