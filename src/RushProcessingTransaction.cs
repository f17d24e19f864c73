/// <summary>
/// Asks HeroService to rush a hero's processing on the given entity.
/// </summary>
public class RushProcessingTransaction : BaseTransaction {
    public RushProcessingTransaction(string entityId) : base() {
        Service = "HeroService";
        Method = "RushProcessing";
        Args.Add("entityId", entityId);
    }
}
