/// <summary>
/// Approves a guild member's invite on the guild service. Once the server responds, it stores the
/// result string and hands itself to the player's guild for handling.
/// </summary>
public class ApproveGuildInviteTransaction : BaseTransaction
{
    public GuildMember Invite;
    public string Result = "Unknown";

    public ApproveGuildInviteTransaction(GuildMember invite) : base()
    {
        Service = "GuildService";
        Method = "ApproveGuildInvite";
        // invite must not be null, because its UserId is read here.
        Args["playerId"] = invite.UserId;

        FlushImmediately = true;

        Invite = invite;
    }

    public override void onComplete()
    {
        if (ResultsRaw.ContainsKey("result"))
        {
            // If the key is missing, Result keeps its default of Unknown.
            Result = ResultsRaw["result"] as string;
        }
        GameState.Player.Guild.HandleGuildApprovalResponse(this);
    }
}
