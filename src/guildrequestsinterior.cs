using System;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// GuildRequestsInterior
/// Template for what can be shown inside the Guild Popup while Requests is the active tab.
/// Normal Interior popup rules should be applied.
/// </summary>
public class GuildRequestsInterior : IGuildInterior
{
    #region Properties

    public UILabel Description;
    public UILabel MemberCount;
    public UILabel NoRequestsLabel;
    public UIGrid ScrollPanel;
    public GameObject ScrollRoot;

    #endregion

    #region Interior Overrides

    /// <see cref="IGuildInterior::Setup"/>
    public override void Setup(GuildManagementPopup parent)
    {
        // Parent must be set before RefreshMembers, which calls Parent.Refresh.
        base.Setup(parent);

        Description.text = JB.Loc("guild_invite_description");
        // Both numbers use the "N0" format, so they come out with group separators and no
        // decimals, e.g. 1234 becomes "1,234" in an en-US culture.
        MemberCount.text = JB.LocWithParams("guild_invite_members_label", new Hash("count", GameState.Player.Guild.Roster.Count.ToString("N0"), "capacity", GameState.Player.Guild.GetCapacity().ToString("N0")));
        NoRequestsLabel.text = JB.Loc("guild_invite_no_invites");

        RefreshMembers();
    }

    /// <see cref="IGuildInterior::OnBecameVisible"/>
    public override void OnBecameVisible()
    {
        // The scroll panel's bottom edge is pinned to the popup with no offset, so the list
        // stretches to the popup's bottom whenever this tab is shown.
        ScrollRoot.GetComponent<UIPanel>().bottomAnchor.target = this.Parent.transform;
        ScrollRoot.GetComponent<UIPanel>().bottomAnchor.absolute = 0;
        ScrollRoot.GetComponent<UIPanel>().UpdateAnchors();
    }

    #endregion

    #region Methods

    public void RefreshMembers()
    {
        // Parent.Refresh runs before the list is rebuilt, so the parent is updated even when no
        // requests remain.
        Parent.Refresh();

        // Clear out the previous list
        foreach (Transform child in ScrollPanel.GetChildList())
        {
            ScrollPanel.RemoveChild(child);
            // DestroyImmediate is used instead of Destroy so the old rows are gone before the grid
            // is refilled and repositioned in this same call.
            DestroyImmediate(child.gameObject);
        }

        // With no received requests the grid stays empty and only the no-requests label shows.
        if (GameState.Player.Guild.ReceivedGuildRequests.Count > 0)
        {
            NoRequestsLabel.gameObject.SetActive(false);

            // Create all new list items
            foreach (GuildMember member in GameState.Player.Guild.ReceivedGuildRequests)
            {
                GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildPlayerRequestItem");
                item.GetComponent<GuildPendingInviteItem>().Setup(member, OnInviteApproved, OnInviteCancelled);
                ScrollPanel.AddChild(item.transform);
                // Scale and position are reset after parenting so each row starts from the grid's
                // own space; Reposition then lays the rows out.
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = Vector3.zero;
            }

            ScrollPanel.Reposition();
        }
        else
        {
            NoRequestsLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// OnInviteApproved
    /// The player has accepted an invite in the form of a button tap.
    /// </summary>
    /// <param name="item">Item.</param>
    public void OnInviteApproved(GuildPendingInviteItem item)
    {
        // Short circuit out if the guild is full.
        if (GameState.Player.Guild.IsFull())
        {
            // A full guild is rejected here, before the waiting screen opens or a request is sent.
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_cant_accept_invite_full"), FlyupTextBehavior.ERROR);
            return;
        }

        GuildMember member = item.Member;
        WaitingScreen.OpenScreen(JB.Loc("loading"));
        GameState.Player.Guild.acceptInvite(member, HandleInviteApprovalResponse);
    }

    /// <summary>
    /// HandleInviteApprovalResponse
    /// </summary>
    /// <param name="member"></param>
    /// <param name="result"></param>
    public void HandleInviteApprovalResponse(GuildMember member, string result)
    {
        // The response is handled only after the waiting screen has closed, so the flyup text and
        // the list rebuild appear on top of the popup.
        WaitingScreen.CloseScreen(() =>
        {
            // The roster is marked dirty on success and on failure alike.
            ServiceLocator.Guilds.RosterDirty = true;

            // "AlreadyAccepted" counts as success, so accepting the same request twice shows the
            // approved message.
            if (result == "OK" || result == "AlreadyAccepted")
            {
                ServiceLocator.Stats.Count("guild", "member", "invited_approved");
                ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_approved_invite", new Hash("screenName", member.ScreenName)), FlyupTextBehavior.DEFAULT);
            }
            else
            {
                // Any other result is appended to a localisation key, so each server result string
                // needs a matching "guild_approved_invite_failed_" entry.
                ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_approved_invite_failed_" + result), FlyupTextBehavior.ERROR);
            }

            RefreshMembers();
        });
    }

    /// <summary>
    /// OnInviteCancelled
    /// The player has cancelled an invite in the form of a button tap.
    /// </summary>
    /// <param name="item">Item.</param>
    public void OnInviteCancelled(GuildPendingInviteItem item)
    {
        ServiceLocator.Stats.Count("guild", "member", "invited_reject");

        GuildMember member = item.Member;

        // The decline sends no waiting screen and no callback; the list is rebuilt at once from
        // the local request list.
        GameState.Player.Guild.declineInvite(member);
        RefreshMembers();
    }

    #endregion
}
