/// <summary>
/// Asks HeroService to rush recruiting on the given entity.
/// </summary>
public class RushRecruitTransaction : BaseTransaction {

    public RushRecruitTransaction(string entityId)
        : base() {

        Service = "HeroService";
        Method = "RushRecruit";

        Args.Add("entityId", entityId);
    }
}
