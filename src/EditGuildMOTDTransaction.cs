/// <summary>
/// Replaces the guild's message of the day and flushes immediately.
/// </summary>
public class EditGuildMOTDTransaction : BaseTransaction
{
    public EditGuildMOTDTransaction(string newMOTD) : base()
    {
        Service = "GuildService";
        Method = "EditGuildMOTD";
        Args["newMOTD"] = newMOTD;

        FlushImmediately = true;
    }
}
