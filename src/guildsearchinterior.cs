/*
 * Drives the guild search tab: it shows recommended guilds or search results as a scrolling list.
 * Selecting a guild slides the panel to a details view and loads its roster. From there the player
 * can go back, open a member's details or request to join. Four fields carry state between
 * asynchronous callbacks. HasLoadedRecommendedGuilds limits recommendations to one request.
 * DidSearch stops late recommendations from replacing search results. LastSearchValue drops
 * repeated or stale searches. CurrentResults holds the list items that are hidden and shown around
 * the slide.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// GuildSearchInterior
/// Template for what can be shown inside the Guild Popup while Search is the active tab.
/// Normal Interior popup rules should be applied.
/// </summary>
public class GuildSearchInterior : IGuildInterior
{
    #region Properties

    public UILabel SearchTitleLabel;
    public UILabel SearchButtonLabel;
    public UIInput SearchBox;
    public UILabel SearchStatusLabel;
    public UIGrid ScrollPanel;
    public GameObject ScrollRoot;
    public GameObject DetailsContainerGO;

    /// <summary>
    /// Created lazily on the first guild click and reused for every later guild.
    /// </summary>
    public GuildViewInterior ViewInterior;
    /// <summary>
    /// Set on each guild click; the join checks and the member check in OnPlayerClicked read it.
    /// </summary>
    public GuildDigest GuildBeingViewed;

    protected bool HasLoadedRecommendedGuilds;
    protected bool DidSearch;

    public string LastSearchValue;

    /// <summary>
    /// Replaced by RenderGuilds on each render, so it holds only the most recent list.
    /// </summary>
    public List<GameObject> CurrentResults = new List<GameObject>();

    #endregion

    #region Interior Overrides

    /// <see cref="IGuildInterior::Setup"/>
    public override void Setup(GuildManagementPopup parent)
    {
        base.Setup(parent);
        DoLocalize();
    }

    /// <see cref="IGuildInterior::OnBecameVisible"/>
    public override void OnBecameVisible()
    {
        ScrollRoot.GetComponent<UIPanel>().bottomAnchor.target = this.Parent.transform;
        ScrollRoot.GetComponent<UIPanel>().bottomAnchor.absolute = 0;
        ScrollRoot.GetComponent<UIPanel>().UpdateAnchors();

        // Recommendations are requested at most once, and only while the player has no guild;
        // later visits keep whatever list is already shown.
        if (GameState.Player.Guild == null && !HasLoadedRecommendedGuilds)
        {
            HasLoadedRecommendedGuilds = true;
            LoadRecommendedGuilds();
        }
        else if(!DidSearch)
        {
            // Without a search, a stale status such as the loading text is cleared when the tab
            // reappears.
            SearchStatusLabel.text = string.Empty;
        }

        // Hack to prevent input focus
        SearchBox.suppressDeselect = true;
        SearchBox.suppressSelect = true;
    }

    #endregion

    #region Methods

    /// <summary>
    /// LoadRecommendedGuilds (special case for when you aren't in a guild)
    /// </summary>
    public void LoadRecommendedGuilds()
    {
        SearchStatusLabel.text = JB.Loc("Loading");
        ServiceLocator.Guilds.GetGuildRecommendations(OnGotGuildRecommendations);
    }

    /// <summary>
    /// OnGotGuildRecommendations
    /// </summary>
    /// <param name="digests"></param>
    public void OnGotGuildRecommendations(List<GuildDigest> digests)
    {
        // If a search has already happened
        if (DidSearch)
        {
            // A search that has already started owns the list, so recommendations that arrive late
            // are dropped.
            return;
        }

        this.RenderGuilds(digests);
    }

    #endregion

    /// <summary>
    /// DoLocalize
    /// </summary>
    public void DoLocalize()
    {
        SearchTitleLabel.text = JB.Loc("guild_search_alliance_label");
        SearchButtonLabel.text = JB.Loc("guild_search_label");
        SearchStatusLabel.text = string.Empty;
        // Setting value to the prompt means an untouched box holds the prompt text, which
        // OnSearchClicked treats as empty input.
        SearchBox.defaultText = SearchBox.value = JB.Loc("guild_search_input_prompt");
    }

    /// <summary>
    /// OnPlayerClicked
    /// </summary>
    /// <param name="member"></param>
    public void OnPlayerClicked(GuildMember member)
    {
        GuildMemberDetails details = ServiceLocator.UIManager.OpenPopupImmediate<GuildMemberDetails>("GuildPlayerDetailsInterior");
        bool isMember = false;
        // Only marks the player as a member when the guild being viewed has the player's own guild
        // id.
        if(GameState.Player.Guild != null && this.GuildBeingViewed.GuildId == GameState.Player.Guild.GuildId)
        {
            isMember = true;
        }
        details.Setup(member, isMember, OnMemberActionTaken);
    }

    /// <summary>
    /// OnMemberActionTaken
    /// </summary>
    public void OnMemberActionTaken()
    {
    }

    /// <summary>
    /// OnSearchClicked
    /// </summary>
    public void OnSearchClicked()
    {
        string param = SearchBox.value.Trim();

        // Make sure the player entered something to search for.
        if (param == string.Empty || param == JB.Loc("guild_search_input_prompt"))
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_validation_failed_EnterName"), FlyupTextBehavior.ERROR);
            return;
        }

        // Make sure the search is unique.
        if (param == LastSearchValue)
        {
            return;
        }

        // Set this for the next time through.
        LastSearchValue = param;

        // The old list is cleared before the request goes out, so the panel is empty while the
        // status shows searching.
        ClearSearchContents();

        // From here on, recommendation responses are ignored.
        DidSearch = true;

        ServiceLocator.Stats.Count("guild", "search", "start");
        SearchStatusLabel.text = JB.Loc("searching");

        // Queue the transaction
        GuildSearchTransaction transaction = new GuildSearchTransaction(param);
        transaction.SuccessCallback = HandleSearchResults;
        transaction.queue();
    }

    /// <summary>
    /// ClearSearchContents
    /// </summary>
    public void ClearSearchContents()
    {
        // clear out the previous list
        foreach (Transform child in ScrollPanel.GetChildList())
        {
            ScrollPanel.RemoveChild(child);
            DestroyImmediate(child.gameObject);
        }
    }

    /// <summary>
    /// TapContentsOff
    /// </summary>
    public void TapContentsOff()
    {
        foreach (GameObject go in CurrentResults)
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// TapContentsOn
    /// </summary>
    public void TapContentsOn()
    {
        foreach (GameObject go in CurrentResults)
        {
            go.SetActive(true);
        }

        TweenUtil.FadeIn(ScrollRoot, 0.15f, 0);
    }

    /// <summary>
    /// RenderGuilds (also used for recommendation box rendering)
    /// </summary>
    public void RenderGuilds(List<GuildDigest> guilds)
    {
        SearchStatusLabel.text = string.Empty;
        ClearSearchContents();
        // The list is replaced rather than appended to, so TapContentsOff and TapContentsOn act
        // only on the latest items.
        CurrentResults = new List<GameObject>();

        foreach (GuildDigest guild in guilds)
        {
            GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildListItem");
            this.CurrentResults.Add(item);

            item.GetComponent<GuildListItem>().Setup(guild, OnGuildListItemClicked);
            ScrollPanel.AddChild(item.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
        }
        // The grid lays its children out once, after all items have been added.
        ScrollPanel.Reposition();
    }

    /// <summary>
    /// OnGuildListItemClicked
    /// </summary>
    /// <param name="item"></param>
    public void OnGuildListItemClicked(GuildListItem item)
    {
        // Load the view interior
        if (ViewInterior == null)
        {
            GameObject vi = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildDetailsPreviewInterior");
            ViewInterior = vi.GetComponent<GuildViewInterior>();

            DetailsContainerGO.AddChild(vi);
            vi.transform.localScale = Vector3.one;
            vi.transform.localPosition = Vector3.zero;

            ViewInterior.ScrollRoot.GetComponent<UIPanel>().bottomAnchor.target = this.Parent.transform;
            ViewInterior.ScrollRoot.GetComponent<UIPanel>().bottomAnchor.absolute = 0;
            ViewInterior.ScrollRoot.GetComponent<UIPanel>().UpdateAnchors();
        }

        ViewInterior.Setup(item.Digest, OnDetailsBackClicked, OnDetailsJoinClicked, OnPlayerClicked);
        this.GuildBeingViewed = item.Digest;
        Hashtable data = new Hashtable();
        // Slides this interior 970 units left in local space, bringing the details container into
        // view.
        data["position"] = new Vector3(-970f, 0, -1f);
        data["time"] = .5f;
        data["isLocal"] = true;
        data["easetype"] = iTween.EaseType.easeInQuint;
        // iTween calls this method by name on the moved object when the slide ends, so the roster
        // only loads once the details view has arrived.
        data["onComplete"] = "BeginLoadingGuildRoster";

        // Hide the results once the tween has finished.
        ServiceLocator.CoroutineEngine.SetTimeout(.5f, TapContentsOff);
        iTween.MoveTo(gameObject, data);
    }

    /// <summary>
    /// BeginLoadingGuildRoster
    /// </summary>
    public void BeginLoadingGuildRoster()
    {
        // Begin loading the new data.
        ViewInterior.BeginGuildLoad();
    }

    /// <summary>
    /// OnDetailsBackClicked
    /// </summary>
    public void OnDetailsBackClicked()
    {
        Hashtable data = new Hashtable();
        data["position"] = Vector3.zero;
        data["time"] = .5f;
        data["isLocal"] = true;
        data["easetype"] = iTween.EaseType.easeInQuint;
        iTween.MoveTo(gameObject, data);

        // Alpha is zeroed now so that TapContentsOn, after the half-second slide back, can
        // reactivate the items and fade them in over 0.15 seconds.
        ScrollRoot.GetComponent<UIPanel>().alpha = 0;
        ServiceLocator.CoroutineEngine.SetTimeout(.5f, TapContentsOn);
    }

    /// <summary>
    /// OnDetailsJoinClicked
    /// </summary>
    public void OnDetailsJoinClicked()
    {
        // Capacity and minimum honor are both checked on the client from the digest before any
        // request is sent.
        if (this.GuildBeingViewed.IsFull)
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_join_full"), FlyupTextBehavior.ERROR);
            return;
        }

        int currentHonor = (int)GameState.Player.GetResourceValue("e_resource_pvp_trophy");
        // For example, with 900 honor and a minimum of 1500, the join is refused and the message
        // shows the minimum formatted with N0.
        if (currentHonor < this.GuildBeingViewed.MinTrophies)
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_join_min_honor", new Hash("honor", this.GuildBeingViewed.MinTrophies.ToString("N0"))), FlyupTextBehavior.ERROR);
            return;
        }

        WaitingScreen.OpenScreen(JB.Loc("loading"));

        JoinGuildTransaction transaction = new JoinGuildTransaction(this.GuildBeingViewed.GuildId, GuildBeingViewed.GuildName);
        transaction.SuccessCallback = HandleJoinResult;
        transaction.queue();
    }

    /// <summary>
    /// HandleJoinResult
    /// </summary>
    /// <param name="bxact"></param>
    public void HandleJoinResult(BaseTransaction bxact)
    {
        // The result is handled only after the waiting screen has closed. A message other than OK
        // or Pending takes neither branch.
        WaitingScreen.CloseScreen(() =>
        {
            JoinGuildTransaction transaction = bxact as JoinGuildTransaction;
            if (transaction.ErrorMessage == "OK")
            {
                ServiceLocator.Stats.Count("guild", "member", "joined");

                // set a few things dirty async style
                ServiceLocator.Guilds.GuildSigilDirty = true;
                ServiceLocator.Guilds.EventLeaderboardDirty = true;
                ServiceLocator.EventManager.LeaderboardDirty = true;
                // Converts the projected server time from milliseconds to seconds; for example,
                // 1,500,000 ms becomes 1500.0.
                ServiceLocator.Guilds.MembersUpdateTimestamp = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;

                ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_join_successful", new Hash("guildName", transaction.GuildName)), FlyupTextBehavior.DEFAULT);

                // Close the popup.
                this.Parent.Close();

                // Load the real guild interior.
                GuildManagementPopup popup = ServiceLocator.UIManager.QueuePopup<GuildManagementPopup>("GuildPopup");
                // The search popup is closed and a fresh guild popup is queued in its place, which
                // shows the joined guild.
                popup.Setup(string.Empty);

               // Join the guild chat room.
                ServiceLocator.Chat.JoinGuildChat(GameState.Player.Guild.RealTimeChannel);

                ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");

            }
            else if (transaction.ErrorMessage == "Pending")
            {
                this.OnDetailsBackClicked();

                ServiceLocator.Stats.Count("guild", "member", "join_pending");

                // Recording the guild id makes GuildViewInterior.Setup show the request-sent label
                // instead of the join button the next time this guild is viewed.
                GameState.Player.GuildInviteSent.Add(transaction.GuildId);
                ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_join_pending", new Hash("guildName", transaction.GuildName)), FlyupTextBehavior.DEFAULT);
            }
        });
    }

    /// <summary>
    /// HandleSearchResults
    /// </summary>
    /// <param name="bxact"></param>
    public void HandleSearchResults(BaseTransaction bxact)
    {
        // The interior has been closed, stop processing.
        if (this == null)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // response that arrives after the interior has closed is ignored.
            return;
        }

        GuildSearchTransaction searchTransaction = bxact as GuildSearchTransaction;

        // This search doesn't match what we last searched for.
        if (searchTransaction.SearchValue != LastSearchValue)
        {
            return;
        }

        if (searchTransaction.Guilds.Count > 0)
        {
            ServiceLocator.Stats.Count("guild", "search", "results");
            SearchStatusLabel.text = string.Empty;
            RenderGuilds(searchTransaction.Guilds);
        }
        else
        {
            ServiceLocator.Stats.Count("guild", "search", "not_found");
            // The list was already cleared in OnSearchClicked, so an empty result leaves only this
            // message.
            SearchStatusLabel.text = JB.Loc("guild_no_results_found");
        }
    }
}
