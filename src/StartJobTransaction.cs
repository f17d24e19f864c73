/// <summary>
/// Starts a job on an entity and flushes at once; when the reply has jobResult, its string form
/// goes to JobManager before base handling runs.
/// </summary>
public class StartJobTransaction : BaseTransaction {

    public StartJobTransaction(string eId, string jobEtId)
        : base() {
        Service = "JobService";
        Method = "StartJob";
        Args.Add("eId", eId);
        Args.Add("etID", jobEtId);

        FlushImmediately = true;
    }

    public override void onComplete() {
        if (this.ResultsRaw.ContainsKey("jobResult")) {
            ServiceLocator.JobManager.HandleJobResult(this.ResultsRaw["jobResult"].ToString());
        }

        base.onComplete();
    }
}
