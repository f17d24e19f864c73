/// <summary>
/// Declines a guild member's invite and records the server's result string.
/// </summary>
public class DeclineGuildInviteTransaction : BaseTransaction
{
    public GuildMember Invite;
    public string Result = "Unknown";

    public DeclineGuildInviteTransaction(GuildMember invite) : base()
    {
        Service = "GuildService";
        Method = "DeclineGuildInvite";
        // invite must not be null, because its UserId is read here.
        Args["playerId"] = invite.UserId;

        Invite = invite;
    }

    public override void onComplete()
    {
        if (ResultsRaw.ContainsKey("result"))
        {
            // Unlike the approve and demote transactions, nothing forwards this to the player's
            // guild, so callers read Result themselves.
            Result = ResultsRaw["result"] as string;
        }
    }
}
