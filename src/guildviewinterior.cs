/*
 * Shows the details of one guild digest: name, policy, honor, member count, join state and sigil.
 * It then fills a member list once a separate load request returns. Setup fills the labels and
 * clears the old list and sigil. BeginGuildLoad must be called afterwards to fetch the roster.
 * GuildLoaded pairs each response with the most recent request. The back, join and member-click
 * buttons only forward to the callbacks given to Setup.
 */
using System;
using UnityEngine;
using JsonFx.Json;

public class GuildViewInterior : MonoBehaviour
{
    #region Properties

    public UILabel GuildLabel;
    public UILabel PolicyLabel;
    public UILabel RequiredHonorLabel;
    public UILabel MembersLabel;
    public UILabel TotalHonorLabel;
    public UILabel DescriptionLabel;
    public UILabel JoinLabel;
    public GameObject BackButtonGO;
    public UIGrid ScrollPanel;
    public GameObject ScrollRoot;
    protected Callback BackCallback;
    protected Callback JoinCallback;
    protected GuildMemberItemClickHandler ViewCallback;
    public GameObject JoinButtonGO;
    public UILabel JoinPendingLabel;
    public UILabel LoadingLabel;
    /// <summary>
    /// Id of the last guild whose roster was requested; OnGuildLoaded ignores responses for any
    /// other guild.
    /// </summary>
    public string GuildLoaded;
    public GuildDigest Digest;
    public GameObject BannerRoot;
    public GuildSigil Sigil;

    #endregion

    #region Methods

    /// <summary>
    /// Setup
    /// </summary>
    /// <param name="digest"></param>
    public void Setup(GuildDigest digest, Callback OnBackCallback, Callback OnJoinCallback, GuildMemberItemClickHandler OnViewPlayerClicked)
    {
        this.BackCallback = OnBackCallback;
        this.JoinCallback = OnJoinCallback;
        this.ViewCallback = OnViewPlayerClicked;

        this.Digest = digest;

        GuildLabel.text = digest.GuildName;
        DescriptionLabel.text = digest.Description;
        PolicyLabel.text = JB.LocWithParams("guild_details_policy_type", new Hash("policy", digest.Policy));
        MembersLabel.text = JB.LocWithParams("guild_details_members_label", new Hash("count", digest.MemberCount.ToString("N0"), "capacity", digest.Capacity.ToString("N0")));
        TotalHonorLabel.text = JB.LocWithParams("guild_details_total_honor", new Hash("honor", digest.TotalHonor.ToString("N0")));
 
        // A minimum of zero or below shows the no-requirement text instead of a number.
        if(digest.MinTrophies > 0)
        {
            RequiredHonorLabel.text = JB.LocWithParams("guild_details_required_honor", new Hash("honor", digest.MinTrophies.ToString("N0")));
        }
        else
        {
            RequiredHonorLabel.text = JB.Loc("guild_details_required_honor_none");
        }

        // The join area has three states: hidden for players already in a guild, a request-sent
        // label when this guild id is in GuildInviteSent, otherwise the join button.
        if(GameState.Player.Guild != null)
        {
            JoinButtonGO.SetActive(false);
            JoinPendingLabel.gameObject.SetActive(false);
        }
        else if(GameState.Player.GuildInviteSent.Contains(digest.GuildId))
        {
            JoinButtonGO.SetActive(false);
            JoinPendingLabel.gameObject.SetActive(true);
            JoinPendingLabel.text = JB.Loc("guild_details_request_sent");
        }
        else
        {
            JoinButtonGO.SetActive(true);
            JoinPendingLabel.gameObject.SetActive(false);
        }

        LoadingLabel.text = JB.Loc("Loading");

        // Clear out the previous list
        foreach (Transform child in ScrollPanel.GetChildList())
        {
            ScrollPanel.RemoveChild(child);
            DestroyImmediate(child.gameObject);
        }

        // Clear out any previous sigil
        if(Sigil != null)
        {
            // The previous sigil is destroyed before a new one is rendered, so repeated Setup
            // calls do not stack sigils under BannerRoot.
            Destroy(Sigil.gameObject);
        }

        Sigil = GuildSigil.Render(BannerRoot, digest);
    }

    /// <summary>
    /// BeginGuildLoad
    /// </summary>
    public void BeginGuildLoad()
    {
        // Recorded before the request is queued, so a slow response for a guild viewed earlier
        // fails the id check in OnGuildLoaded.
        GuildLoaded = Digest.GuildId;

        // Clear out the previous list
        foreach (Transform child in ScrollPanel.GetChildList())
        {
            ScrollPanel.RemoveChild(child);
            DestroyImmediate(child.gameObject);
        }

        // Fire the transaction to load the rest of the guild.
        GuildLoadTransaction transaction = new GuildLoadTransaction(Digest.GuildId);
        transaction.SuccessCallback = OnGuildLoaded;
        transaction.queue();
    }

    /// <summary>
    /// OnGuildLoaded
    /// </summary>
    /// <param name="bxact"></param>
    public void OnGuildLoaded(BaseTransaction bxact)
    {
        GuildLoadTransaction transaction = bxact as GuildLoadTransaction;

        // The interior is dead inside, return.
        if (this == null || this.GuildLoaded != transaction.GuildId)
        {
            // Covers an interior destroyed by Unity, which compares equal to null, and a response
            // for another guild.
            return;
        }

        LoadingLabel.text = string.Empty;

        // When the load gives no guild, the loading text is still cleared and the list stays
        // empty.
        if (transaction.GuildLoaded != null)
        {
            Guild guild = transaction.GuildLoaded;
            var sortedMembers = guild.SortedMembers;
            int cnt = 0;
            foreach (GuildMember member in sortedMembers)
            {
                GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildPlayerListItem");
                // Each item receives its position in the sorted order; for example, three members
                // get 0, 1 and 2.
                item.GetComponent<GuildMemberItem>().Setup(member, cnt, OnPlayerClicked);
                ScrollPanel.AddChild(item.transform);
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = Vector3.zero;
                cnt++;
            }
            this.ScrollPanel.Reposition();
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// OnPlayerClicked
    /// </summary>
    public void OnPlayerClicked(GuildMember member)
    {
        if(this.ViewCallback != null)
        {
            this.ViewCallback(member);
        }
    }

    /// <summary>
    /// OnBackClicked
    /// </summary>
    public void OnBackClicked()
    {
        if(this.BackCallback != null)
        {
            this.BackCallback();
        }
    }

    /// <summary>
    /// OnJoinClicked
    /// </summary>
    public void OnJoinClicked()
    {
        if(this.JoinCallback != null)
        {
            this.JoinCallback();
        }
    }

    #endregion
}
