/*
 * Asks the admin service to clear sent guild invites. The constructor empties the player's local
 * sent-invite list right away, before any server response.
 */
using System.Collections.Generic;

public class AdminClearSentGuildInvitesTransaction : BaseTransaction
{
    public AdminClearSentGuildInvitesTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ClearGuildInvitesSent";
        FlushImmediately = true;

        GameState.Player.GuildInviteSent = new List<string>();
    }

    public override void onComplete()
    {
    }
}
