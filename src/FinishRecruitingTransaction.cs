/// <summary>
/// Asks HeroService to finish recruiting the hero with this entity ID.
/// </summary>
public class FinishRecruitingTransaction : BaseTransaction {
	public FinishRecruitingTransaction(string entityId) {
		Service = "HeroService";
		Method = "FinishRecruit";
		Args["entityId"] = entityId;
	}

}
