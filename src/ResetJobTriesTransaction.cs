/// <summary>
/// Resets the job tries for an entity and a job template, sending jobEtId as etID.
/// </summary>
public class ResetJobTriesTransaction : BaseTransaction {

    public ResetJobTriesTransaction(string eId, string jobEtId) : base() {
        Service = "JobService";
        Method = "ResetJobTries";
        Args.Add("eId", eId);
        Args.Add("etID", jobEtId);
    }
}
