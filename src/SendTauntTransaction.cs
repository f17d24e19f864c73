/// <summary>
/// Sends a taunt to a PvP opponent and flushes the request immediately.
/// </summary>
public class SendTauntTransaction : BaseTransaction {
    public SendTauntTransaction(string tauntId, string opponentId) : base() {
        Service = "PvpService";
        Method = "SendTaunt";
        Args.Add("tauntId", tauntId);
        Args.Add("opponentId", opponentId);
        FlushImmediately = true;
    }
}
