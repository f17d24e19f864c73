/// <summary>
/// Demotes a guild member, records the server's result and hands itself to the player's guild for
/// handling.
/// </summary>
public class DemoteGuildMemberTransaction : BaseTransaction
{
    public GuildMember Member;
    public string Result = "Unknown";

    public DemoteGuildMemberTransaction(GuildMember member) : base()
    {
        Service = "GuildService";
        Method = "DemoteMember";
        // member must not be null.
        Args["playerId"] = member.UserId;

        FlushImmediately = true;

        Member = member;
    }

    public override void onComplete()
    {
        if (ResultsRaw.ContainsKey("result"))
        {
            // If the key is missing, Result keeps its default of Unknown before the guild handler
            // sees it.
            Result = ResultsRaw["result"] as string;
        }
        GameState.Player.Guild.HandleGuildDemoteResponse(this);
    }
}
