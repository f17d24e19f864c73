/// <summary>
/// Sends the second hero pick to HeroService with entity and template IDs, passing oathId as the
/// buildingId argument.
/// </summary>
public class FTUEPickSecondHeroTransaction : BaseTransaction {
	public FTUEPickSecondHeroTransaction(EntityPersistentData data, string oathId) {
		Service = "HeroService";
		Method = "PickSecondaryHero";
		Args["id"] = data.EntityId;
		Args["entityTemplateId"] = data.EntityTemplateId;
		Args["buildingId"] = oathId;
	}

	public override void onComplete() {
		base.onComplete();
	}
}
