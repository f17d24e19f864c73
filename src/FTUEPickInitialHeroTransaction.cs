/// <summary>
/// Sends the first hero pick to HeroService with the hero's entity ID, template ID and custom name.
/// </summary>
public class FTUEPickInitialHeroTransaction : BaseTransaction {
	public FTUEPickInitialHeroTransaction(EntityPersistentData data) {
		Service = "HeroService";
		Method = "PickInitialHero";
		Args["id"] = data.EntityId;
		Args["entityTemplateId"] = data.EntityTemplateId;
		Args["customName"] = data.Stats.CustomName;
	}

	public override void onComplete() {
		base.onComplete();
	}
}
