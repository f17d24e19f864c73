/*
 * Hosts the guild screens as up to four tabs. The tab set depends on whether the player has a
 * guild and whether their role is a plain member. Each tab's interior prefab is created lazily
 * under its tab container, given Setup(this) once, and told OnBecameVisible each time it is
 * activated. Interiors report edits through BroadcastGuildDataUpdated, which passes the change to
 * every built interior and refreshes the glow. Setup must run first, because it stores the default
 * tab that BeginRender and SetupTabs read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildManagementPopup : PopupBehavior
{
	public class GuildTabConfiguration
	{
		public string LocKey;

		/// <summary>
		/// When set, it is used for both labels instead of the text for LocKey; the invites tab
		/// uses it to show its request count.
		/// </summary>
		public string LocalizedString;

		public string PrefabName;

		public IGuildInterior Interior;

		public GameObject ContentsContainer;

		public UILabel ActiveLabel;

		public UILabel InactiveLabel;

		public GuildTabConfiguration(string locKey, string prefabName, GameObject container, UILabel activeLabel, UILabel inactiveLabel)
		{
			LocKey = locKey;
			PrefabName = prefabName;
			ContentsContainer = container;
			ActiveLabel = activeLabel;
			InactiveLabel = inactiveLabel;
		}
	}

	public UILabel TitleLabel;

	public GameObject Tab1Container;

	public GameObject Tab1Contents;

	public GameObject Tab1ButtonContainer;

	public UILabel Tab1Label;

	public UILabel Tab1LabelActive;

	public GameObject Tab2Container;

	public GameObject Tab2Contents;

	public GameObject Tab2ButtonContainer;

	public UILabel Tab2Label;

	public UILabel Tab2LabelActive;

	public GameObject Tab3Container;

	public GameObject Tab3Contents;

	public GameObject Tab3ButtonContainer;

	public UILabel Tab3Label;

	public UILabel Tab3LabelActive;

	public GameObject Tab4Container;

	public GameObject Tab4Contents;

	public GameObject Tab4ButtonContainer;

	public UILabel Tab4Label;

	public UILabel Tab4LabelActive;

	/// <summary>
	/// Set only when the invites tab exists, which is for a non-member role; Refresh does nothing
	/// while it is null.
	/// </summary>
	protected GuildTabConfiguration InvitesTab;

	protected string defaultTab;

	protected bool IsClosing;

	public UISprite Glow;

	public List<GuildTabConfiguration> Tabs;

	public void Setup(string defaultTab = "")
	{
		this.defaultTab = defaultTab;
		BeginRender();
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void BeginRender()
	{
		SetupTabs();
		TitleLabel.text = JB.Loc("guild_management_title");
		if (string.IsNullOrEmpty(defaultTab))
		{
			ActivateTabContents(0);
		}
		SyncGlowColor();
	}

	public void SetupTabs()
	{
		Tabs = new List<GuildTabConfiguration>();
		// Without a guild the tabs are join and create. A plain member gets manage, search and
		// mercs. Any other role gets manage, invites, search and mercs, so the search and mercs
		// tabs move to a different container depending on the role.
		if (GameState.Player.Guild == null)
		{
			Tabs.Add(new GuildTabConfiguration("guild_tab_join", "GuildSearchInterior", Tab1Contents, Tab1Label, Tab1LabelActive));
			Tabs.Add(new GuildTabConfiguration("guild_tab_create", "GuildCreateEditInterior", Tab2Contents, Tab2Label, Tab2LabelActive));
		}
		else
		{
			Tabs.Add(new GuildTabConfiguration("guild_tab_manage", "GuildManageInterior", Tab1Contents, Tab1Label, Tab1LabelActive));
			if (GameState.Player.Guild.MyRole != "MEMBER")
			{
				GuildTabConfiguration guildTabConfiguration = new GuildTabConfiguration("guild_tab_invites", "GuildRequestsInterior", Tab2Contents, Tab2Label, Tab2LabelActive);
				if (GameState.Player.Guild.ReceivedGuildRequests.Count > 0)
				{
					guildTabConfiguration.LocalizedString = JB.LocWithParams("guild_tab_invites_outstanding", Hash.Create("count", GameState.Player.Guild.ReceivedGuildRequests.Count.ToString("N0")));
				}
				else
				{
					guildTabConfiguration.LocalizedString = JB.Loc("guild_tab_invites");
				}
				InvitesTab = guildTabConfiguration;
				Tabs.Add(guildTabConfiguration);
				Tabs.Add(new GuildTabConfiguration("guild_tab_search", "GuildSearchInterior", Tab3Contents, Tab3Label, Tab3LabelActive));
				Tabs.Add(new GuildTabConfiguration("guild_tab_mercs", "GuildRentHeroInterior", Tab4Contents, Tab4Label, Tab4LabelActive));
			}
			else
			{
				Tabs.Add(new GuildTabConfiguration("guild_tab_search", "GuildSearchInterior", Tab2Contents, Tab2Label, Tab2LabelActive));
				Tabs.Add(new GuildTabConfiguration("guild_tab_mercs", "GuildRentHeroInterior", Tab3Contents, Tab3Label, Tab3LabelActive));
			}
		}
		// Each unused tab button is hidden and removed from the toggle lists of the buttons before
		// it, so those buttons do not switch it back on.
		if (Tabs.Count < 2)
		{
			Tab1ButtonContainer.GetComponent<UIToggledObjects>().activate.Remove(Tab2ButtonContainer);
			Tab2ButtonContainer.SetActive(value: false);
		}
		if (Tabs.Count < 3)
		{
			Tab1ButtonContainer.GetComponent<UIToggledObjects>().activate.Remove(Tab3ButtonContainer);
			Tab2ButtonContainer.GetComponent<UIToggledObjects>().activate.Remove(Tab3ButtonContainer);
			Tab3ButtonContainer.SetActive(value: false);
		}
		if (Tabs.Count < 4)
		{
			Tab1ButtonContainer.GetComponent<UIToggledObjects>().activate.Remove(Tab4ButtonContainer);
			Tab2ButtonContainer.GetComponent<UIToggledObjects>().activate.Remove(Tab4ButtonContainer);
			Tab3ButtonContainer.GetComponent<UIToggledObjects>().activate.Remove(Tab4ButtonContainer);
			Tab4ButtonContainer.SetActive(value: false);
		}
		// Every tab's interior is built and set up here, in tab order, so tabs not yet visited can
		// still receive BroadcastGuildDataUpdated.
		for (int i = 0; i < Tabs.Count; i++)
		{
			ActivateTabContents(i);
		}
		foreach (GuildTabConfiguration tab in Tabs)
		{
			if (!string.IsNullOrEmpty(tab.LocalizedString))
			{
				tab.InactiveLabel.text = (tab.ActiveLabel.text = tab.LocalizedString);
			}
			else
			{
				tab.InactiveLabel.text = (tab.ActiveLabel.text = JB.Loc(tab.LocKey));
			}
			// The default tab is matched by prefab name, so a value such as GuildSearchInterior
			// selects the search tab in any layout. A match at index 0 stops the loop, and any
			// later tab's labels are left unset.
			if (!(defaultTab == tab.PrefabName))
			{
				continue;
			}
			int num = Tabs.IndexOf(tab);
			if (num == 0)
			{
				break;
			}
			// Switches the visible container from tab 1 to the matched tab and hides that tab's
			// own button.
			Tab1ButtonContainer.SetActive(value: true);
			Tab1Container.SetActive(value: false);
			if (num == 1)
			{
				Tab2ButtonContainer.SetActive(value: false);
				Tab2Container.SetActive(value: true);
			}
			if (num == 2)
			{
				Tab3ButtonContainer.SetActive(value: false);
				Tab3Container.SetActive(value: true);
			}
			if (num == 3)
			{
				Tab4ButtonContainer.SetActive(value: false);
				Tab4Container.SetActive(value: true);
			}
			ActivateTabContents(Tabs.IndexOf(tab));
		}
	}

	public void ActivateTabContents(int index)
	{
		// Tabs[index] throws for an index at or past Tabs.Count, so only buttons for existing tabs
		// may call this.
		GuildTabConfiguration guildTabConfiguration = Tabs[index];
		if (guildTabConfiguration.Interior == null)
		{
			GameObject gameObject = global::ServiceLocator.ResourceCache.FetchPrefabFromDisk(guildTabConfiguration.PrefabName);
			guildTabConfiguration.ContentsContainer.AddChild(gameObject);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			guildTabConfiguration.Interior = gameObject.GetComponent<IGuildInterior>();
			guildTabConfiguration.Interior.Setup(this);
		}
		guildTabConfiguration.Interior.OnBecameVisible();
	}

	public void OnTab1Activated()
	{
		ActivateTabContents(0);
	}

	public void OnTab2Activated()
	{
		ActivateTabContents(1);
	}

	public void OnTab3Activated()
	{
		ActivateTabContents(2);
	}

	public void OnTab4Activated()
	{
		ActivateTabContents(3);
	}

	public void OnCloseClicked()
	{
		Close();
	}

	public void BroadcastGuildDataUpdated()
	{
		foreach (GuildTabConfiguration tab in Tabs)
		{
			// Interiors not yet built are skipped.
			if (tab.Interior != null)
			{
				tab.Interior.OnGuildDataChanged();
			}
		}
		SyncGlowColor();
		GameState.Player.Guild.BroadcastUpdate();
		global::ServiceLocator.Guilds.OnGuildStateUpdated();
	}

	public void SyncGlowColor()
	{
		Glow.color = global::ServiceLocator.Guilds.GetGlowColor();
	}

	public override void Close()
	{
		IsClosing = true;
		base.Close();
	}

	public void Refresh()
	{
		if (InvitesTab != null)
		{
			string text;
			// The invites tab labels switch between a request count, such as 3 giving the
			// outstanding text with count 3, and the plain invites text when there are no
			// requests.
			if (GameState.Player.Guild.ReceivedGuildRequests.Count > 0)
			{
				UILabel activeLabel = InvitesTab.ActiveLabel;
				text = JB.LocWithParams("guild_tab_invites_outstanding", Hash.Create("count", GameState.Player.Guild.ReceivedGuildRequests.Count.ToString("N0")));
				InvitesTab.InactiveLabel.text = text;
				activeLabel.text = text;
			}
			else
			{
				UILabel activeLabel2 = InvitesTab.ActiveLabel;
				text = JB.Loc("guild_tab_invites");
				InvitesTab.InactiveLabel.text = text;
				activeLabel2.text = text;
			}
		}
	}
}
