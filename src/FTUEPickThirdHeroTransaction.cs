/// <summary>
/// Sends the third hero pick to HeroService; it matches the second-pick request except for the
/// server method name.
/// </summary>
public class FTUEPickThirdHeroTransaction : BaseTransaction {
	public FTUEPickThirdHeroTransaction(EntityPersistentData data, string oathId) {
		Service = "HeroService";
		Method = "PickThirdHero";
		Args["id"] = data.EntityId;
		Args["entityTemplateId"] = data.EntityTemplateId;
		Args["buildingId"] = oathId;
	}

	public override void onComplete() {
		base.onComplete();
	}
}
