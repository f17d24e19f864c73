using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Alliances as players make them: two accounts on one server stand-in, their games run one after the other (the
/// engine is static: one game at a time), each from the guilds' town (Data/guilds.json).
/// </summary>
public class GuildTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";
	const string Popup = Hud + "GuildPopup(Clone)/";
	const string Search = Popup + "Tab1Container/Contents/GuildSearchInterior(Clone)/";
	const string Create = Popup + "Tab2Container/Contents/GuildCreateEditInterior(Clone)/CreateEditContainerGO/";
	const string Manage = Popup + "Tab1Container/Contents/GuildManageInterior(Clone)/";

	readonly string m_Dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
	readonly string m_Url;

	public GuildTests()
	{
		m_Url = TestGame.RunServer("YOUR_SECRET_KEY", "--data", Path.Combine(m_Dir, "server"), "--newplayer", Path.Combine(AppContext.BaseDirectory, "Data", "guilds.json"));
	}

	/// <summary>A player's game (a device with its own data folder) started against the shared server, in the town.</summary>
	GameHost Play(string player, string url = null)
	{
		return TestGame.StartGame(url ?? m_Url, Path.Combine(m_Dir, player));
	}

	/// <summary>The guild hall's guild button: the touch at the point show gives for the hall, then the button.</summary>
	static void OpenGuildPopup(GameHost host)
	{
		Match hall = Regex.Match(host.Show(), @"fixture fixture_guildhall \(e_building_guildhall_01\) at (\d+) (\d+)");
		Assert.True(hall.Success, host.Show());
		host.Touch(new Vector2(float.Parse(hall.Groups[1].Value), float.Parse(hall.Groups[2].Value)));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextGuildManagement"), host.Show());
		host.RunSeconds(1f);
	}

	/// <summary>The create tab's form filled with the name and sent.</summary>
	static void CreateAlliance(GameHost host, string name)
	{
		OpenGuildPopup(host);
		Assert.True(host.Tap(Popup + "Tab2ButtonContainer"));
		host.RunSeconds(0.5f);
		if (name != null)
		{
			Assert.True(host.Type(Create + "AllianceName " + name));
		}
		Assert.True(host.Tap(Create + "CreateFooterGO/CreateButton"));
	}

	/// <summary>The search tab finds the alliance by the text (its row showing that label), opens it and asks to join.</summary>
	static void SearchAndJoin(GameHost host, string text, string shown)
	{
		Assert.True(host.Type(Search + "SearchBox " + text));
		Assert.True(host.RunUntil(() => host.Show().Contains(shown), 10f), host.Show());
		Assert.True(host.Tap(Search + "ScrollRoot/Grid/GuildListItem(Clone)"));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Search + "DetailsContainerGO/GuildDetailsPreviewInterior/JoinButtonGO"));
	}

	[Fact]
	public void APlayerCreatesAnAllianceAtTheGuildHallAndLeadsIt()
	{
		GameHost host = Play("a");
		CreateAlliance(host, "Iron Wolves");

		Assert.True(host.RunUntil(() => host.Show().Contains(Manage + "GuildLabel: Iron Wolves"), 10f), host.Show());
		string shown = host.Show();
		Assert.Contains("FlyupText(Clone)/Text: Iron Wolves is founded!", shown);
		Assert.Contains(Manage + "MembersLabel: Members: 1/20", shown);
		Assert.Contains("GuildPlayerListItem(Clone)/RoleLabel: Leader", shown);
		Assert.Contains(Popup + "Tab2ButtonContainer/Label: Requests", shown);
		// The creation cost (master tuning's GuildCreation) is paid, and stays paid at the next start.
		Assert.Contains("HUD(Clone)/CoinLabel: 900", shown);
		host.Quit();
		host = Play("a");
		Assert.Contains("HUD(Clone)/CoinLabel: 900", host.Show());
		host.Quit();
	}

	[Fact]
	public void ASecondPlayerFindsTheAllianceBySearchAndJoinsIt()
	{
		GameHost first = Play("a");
		CreateAlliance(first, "Iron Wolves");
		Assert.True(first.RunUntil(() => first.Show().Contains(Manage + "GuildLabel: Iron Wolves"), 10f), first.Show());
		first.Quit();

		GameHost second = Named("b", "Brom");
		OpenAlliance(second);
		Assert.True(second.Type(Search + "SearchBox wolves"));
		Assert.True(second.RunUntil(() => second.Show().Contains("GuildListItem(Clone)/GuildNameLabel: Iron Wolves"), 10f), second.Show());
		Assert.Contains("GuildListItem(Clone)/MembersCountLabel: 1/20", second.Show());

		Assert.True(second.Tap(Search + "ScrollRoot/Grid/GuildListItem(Clone)"));
		Assert.True(second.RunUntil(() => second.Show().Contains("GuildDetailsPreviewInterior/ScrollRoot/Grid/GuildPlayerListItem(Clone)/RoleLabel: Leader"), 10f), second.Show());
		Assert.True(second.Tap(Search + "DetailsContainerGO/GuildDetailsPreviewInterior/JoinButtonGO"));

		Assert.True(second.RunUntil(() => second.Show().Contains(Manage + "MembersLabel: Members: 2/20"), 10f), second.Show());
		Assert.Contains("FlyupText(Clone)/Text: You joined Iron Wolves!", second.Show());
		Assert.Contains(Manage + "GuildLabel: Iron Wolves", second.Show());
		Assert.Contains(Manage + "ScrollRoot/Grid/GuildPlayerListItem(Clone)/LevelLabel: Level 1", second.Show());
		// The chat shows the alliance's channel, with the name chosen in this game in the join message.
		Assert.True(second.RunUntil(() => second.Show().Contains(Chat + "LogScrollView/Grid/ChatLogItem(Clone)/BodyLabel: Brom joined the alliance."), 10f), second.Show());
		Assert.Contains(Chat + "ChannelLabel: Alliance", second.Show());

		// A guild mate's details: the leader's row opens them, without the officers' actions for a member.
		Assert.True(second.Tap(Manage + "ScrollRoot/Grid/GuildPlayerListItem(Clone)"));
		second.RunSeconds(0.5f);
		string details = second.Show();
		Assert.Contains("popup: " + Hud + "GuildPlayerDetailsInterior(Clone) (GuildMemberDetails)", details);
		Assert.Contains("GuildPlayerDetailsInterior(Clone)/RoleGO/PlayerRole: Leader", details);
		Assert.DoesNotContain("KickOutButtonGO", details);
		second.Quit();

		// The member's next start loads the alliance: the guild hall opens on it.
		GameHost again = Play("b");
		OpenAlliance(again);
		Assert.Contains(Manage + "MembersLabel: Members: 2/20", again.Show());
		again.Quit();
	}

	[Fact]
	public void JoiningAnInviteOnlyAllianceSendsARequest()
	{
		GameHost first = Play("a");
		OpenGuildPopup(first);
		Assert.True(first.Tap(Popup + "Tab2ButtonContainer"));
		first.RunSeconds(0.5f);
		Assert.True(first.Tap(Create + "AllianceTypeRight"));
		Assert.Contains(Create + "AllianceTypeValue: Invite only", first.Show());
		Assert.True(first.Type(Create + "AllianceName Iron Wolves"));
		Assert.True(first.Tap(Create + "CreateFooterGO/CreateButton"));
		Assert.True(first.RunUntil(() => first.Show().Contains(Manage + "PolicyLabel: Type: Invite"), 10f), first.Show());
		first.Quit();

		GameHost second = Play("b");
		OpenGuildPopup(second);
		SearchAndJoin(second, "Iron", "GuildListItem(Clone)/PolicyLabel: Invite only");
		Assert.True(second.RunUntil(() => second.Show().Contains("FlyupText(Clone)/Text: Your request to join Iron Wolves was sent."), 10f), second.Show());
		// Still without an alliance: the join and create tabs.
		Assert.Contains(Popup + "Tab2ButtonContainer/Label: Create", second.Show());
		second.Quit();
	}

	[Fact]
	public void AnEmptyOrTakenAllianceNameEndsInTheGamesMessage()
	{
		GameHost first = Play("a");
		CreateAlliance(first, null);
		first.RunSeconds(0.5f);
		Assert.Contains("FlyupText(Clone)/Text: Enter a name for your alliance.", first.Show());
		Assert.Contains(Create + "AllianceName/Label: Enter a name", first.Show());

		Assert.True(first.Type(Create + "AllianceName Iron Wolves"));
		Assert.True(first.Tap(Create + "CreateFooterGO/CreateButton"));
		Assert.True(first.RunUntil(() => first.Show().Contains(Manage + "GuildLabel: Iron Wolves"), 10f), first.Show());
		first.Quit();

		GameHost second = Play("b");
		CreateAlliance(second, "iron wolves ");
		Assert.True(second.RunUntil(() => second.Show().Contains("FlyupText(Clone)/Text: An alliance of that name already exists."), 10f), second.Show());
		// The player stays without an alliance, on the create form, and pays nothing.
		Assert.Contains(Create + "CreateFooterGO/CreateButton/CreateLabel: Create", second.Show());
		Assert.Contains("HUD(Clone)/CoinLabel: 1,000", second.Show());
		second.Quit();
	}

	const string Chat = Hud + "ChatView(Clone)/Container/";

	/// <summary>What the server stand-in keeps, as it last saved it.</summary>
	string ServerState(string server = "server")
	{
		string path = Path.Combine(m_Dir, server, "state.json");
		return File.Exists(path) ? File.ReadAllText(path) : "";
	}

	/// <summary>
	/// The player names the town, as the guild hall's first upgrade asks (the naming popup), which joins chat; the
	/// guild hall's upgrade popup that opens with it is left as it is.
	/// </summary>
	static void NameTown(GameHost host, string name)
	{
		const string Naming = Hud + "NamingPopup(Clone)/";
		Match hall = Regex.Match(host.Show(), @"fixture fixture_guildhall \(e_building_guildhall_01\) at (\d+) (\d+)");
		Assert.True(hall.Success, host.Show());
		host.Touch(new Vector2(float.Parse(hall.Groups[1].Value), float.Parse(hall.Groups[2].Value)));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextUpgrade"));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Naming + "NameButton"), host.Show());
		Assert.True(host.Type(Naming + "NameButton/NameField " + name));
		Assert.True(host.Tap(Naming + "ConfirmButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Chat + "ChannelLabel: Global"), 20f), host.Show());
	}

	[Fact]
	public void AMessageOnePlayerSendsShowsInTheOtherPlayersChat()
	{
		GameHost first = Play("a");
		NameTown(first, "Aria");
		// An empty message is not sent.
		Assert.True(first.Type(Chat + "MessageInput    "));
		Assert.DoesNotContain("ChatLogItem(Clone)", first.Show());
		Assert.True(first.Type(Chat + "MessageInput Hello from Aria"));
		// The player's own message shows at once; the server has it once the batch is sent.
		Assert.Contains(Chat + "LogScrollView/Grid/ChatLogItem(Clone)/BodyLabel: Hello from Aria", first.Show());
		Assert.Contains(Chat + "LogScrollView/Grid/ChatLogItem(Clone)/YouSenderNameLabel: Aria", first.Show());
		Assert.True(first.RunUntil(() => ServerState().Contains("Hello from Aria"), 30f));
		first.Quit();

		GameHost second = Named("b", "Brom");
		Assert.True(second.RunUntil(() => second.Show().Contains("ChatLogItem(Clone)/BodyLabel: Hello from Aria"), 20f), second.Show());
		string shown = second.Show();
		Assert.Contains("ChatLogItem(Clone)/SenderNameLabel: Aria", shown);
		Assert.Contains(Hud + "ChatView(Clone)/BadgeGO/BadgeLabel: 1", shown);

		// Aria's row opens her details, from which she is reported.
		Assert.True(second.Tap(Chat + "LogScrollView/Grid/ChatLogItem(Clone)"));
		second.RunSeconds(0.5f);
		Assert.True(second.Tap(Hud + "GuildPlayerDetailsInterior(Clone)/ReportButtonGO"), second.Show());
		Confirm(second, "report");
		Assert.True(second.RunUntil(() => second.Show().Contains("FlyupText(Clone)/Text: The player was reported."), 5f), second.Show());
		Assert.True(second.RunUntil(() => Regex.IsMatch(ServerState(), "\"Reports\": \\{\\s*\""), 30f));
		second.Quit();

		// The next start brings the channel's messages back with the chat.
		GameHost again = Play("a");
		Assert.True(again.RunUntil(() => again.Show().Contains("ChatLogItem(Clone)/BodyLabel: Hello from Aria"), 10f), again.Show());
		again.Quit();
	}

	/// <summary>
	/// A player named at the guild hall (NameTown), as alliance news goes to the alliance's chat, the hall's upgrade
	/// then started as its arrow asks.
	/// </summary>
	GameHost Named(string player, string name)
	{
		GameHost host = Play(player);
		NameTown(host, name);
		Assert.True(host.Tap(Hud + "GuildHallUpgradePopup(Clone)/UpgradeButton"));
		host.RunSeconds(1f);
		return host;
	}

	/// <summary>The HUD's alliance button opens the guild popup.</summary>
	static void OpenAlliance(GameHost host)
	{
		Assert.True(host.Tap(Hud + "HUD(Clone)/Submenu/AllianceButton"), host.Show());
		host.RunSeconds(1f);
	}

	/// <summary>The player founds the alliance from the HUD's alliance button, invite only or open.</summary>
	static void Found(GameHost host, string name, bool inviteOnly)
	{
		OpenAlliance(host);
		Assert.True(host.Tap(Popup + "Tab2ButtonContainer"));
		host.RunSeconds(0.5f);
		if (inviteOnly)
		{
			Assert.True(host.Tap(Create + "AllianceTypeRight"));
		}
		Assert.True(host.Type(Create + "AllianceName " + name));
		Assert.True(host.Tap(Create + "CreateFooterGO/CreateButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Manage + "GuildLabel: " + name), 10f), host.Show());
	}

	/// <summary>The timed confirmation's button once its countdown has ended.</summary>
	static void Confirm(GameHost host, string button)
	{
		const string Timed = Hud + "TimedDefaultPopup(Clone)/OkButton";
		Assert.True(host.RunUntil(() => host.Show().Contains(Timed + "/OkLabel: " + button), 12f), host.Show());
		Assert.True(host.Tap(Timed));
	}

	[Fact]
	public void TheLastMemberLeavingDisbandsTheAlliance()
	{
		GameHost host = Named("a", "Aria");
		Found(host, "Iron Wolves", false);
		// Back in town, the chat shows the alliance's channel, with the name chosen in this game in the join message.
		Assert.True(host.Tap(Popup + "CloseButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Chat + "LogScrollView/Grid/ChatLogItem(Clone)/BodyLabel: Aria joined the alliance."), 10f), host.Show());
		Assert.Contains(Chat + "ChannelLabel: Alliance", host.Show());
		OpenAlliance(host);
		Assert.True(host.Tap(Manage + "LeaveButton"));
		Confirm(host, "delete");
		Assert.True(host.RunUntil(() => host.Show().Contains("FlyupText(Clone)/Text: You left Iron Wolves."), 5f), host.Show());
		Assert.True(host.RunUntil(() => !host.Show().Contains("popup: "), 5f), host.Show());
		Assert.True(host.RunUntil(() => !ServerState().Contains("\"Name\": \"Iron Wolves\""), 10f));

		OpenAlliance(host);
		Assert.Contains(Popup + "Tab2ButtonContainer/Label: Create", host.Show());
		host.Quit();
	}

	/// <summary>The path of the list's row that shows that name: Name#N, the N-th same-named row in show's order.</summary>
	static string RowOf(GameHost host, string grid, string row, string name)
	{
		List<string> names = Regex.Matches(host.Show(), Regex.Escape(grid + row) + "/NameLabel: (.*)\n").Select(m => m.Groups[1].Value).ToList();
		Assert.True(names.Contains(name), host.Show());
		return grid + row + "#" + (names.IndexOf(name) + 1);
	}

	/// <summary>How many times show prints the text (e.g. a label of same-named rows).</summary>
	static int Count(GameHost host, string text)
	{
		return Regex.Matches(host.Show(), Regex.Escape(text)).Count;
	}

	[Fact]
	public void TheLeaderApprovesOneRequestDeclinesAnotherThenPromotesDemotesAndKicksTheMember()
	{
		GameHost first = Named("a", "Aria");
		Found(first, "Iron Wolves", true);
		first.Quit();

		GameHost second = Named("b", "Brom");
		OpenAlliance(second);
		SearchAndJoin(second, "Iron", "GuildListItem(Clone)/GuildNameLabel: Iron Wolves");
		Assert.True(second.RunUntil(() => second.Show().Contains("Your request to join Iron Wolves was sent."), 10f), second.Show());
		second.Quit();
		GameHost third = Play("c");
		OpenAlliance(third);
		SearchAndJoin(third, "Iron", "GuildListItem(Clone)/GuildNameLabel: Iron Wolves");
		Assert.True(third.RunUntil(() => third.Show().Contains("Your request to join Iron Wolves was sent."), 10f), third.Show());
		third.Quit();

		// The leader's next start brings the requests: Brom's is approved, the other one declined.
		const string Requests = Popup + "Tab2Container/Contents/GuildRequestsInterior(Clone)/";
		GameHost leader = Play("a");
		OpenAlliance(leader);
		Assert.Contains(Popup + "Tab2ButtonContainer/Label: Requests (2)", leader.Show());
		Assert.True(leader.Tap(Popup + "Tab2ButtonContainer"));
		leader.RunSeconds(0.5f);
		Assert.True(leader.Tap(RowOf(leader, Requests + "ScrollRoot/Grid/", "GuildPlayerRequestItem(Clone)", "Brom") + "/YesButton"));
		Assert.True(leader.RunUntil(() => leader.Show().Contains("FlyupText(Clone)/Text: Brom joined the alliance."), 10f), leader.Show());
		Assert.True(leader.Tap(Requests + "ScrollRoot/Grid/GuildPlayerRequestItem(Clone)/NoButton"));
		Assert.Contains(Requests + "NoRequestsLabel: No requests to join.", leader.Show());
		Assert.True(leader.RunUntil(() => ServerState().Contains("\"PendingInvites\": []"), 10f));

		// Brom on the roster: his town visited, then he is promoted to officer, demoted again, and put out.
		const string Details = Hud + "GuildPlayerDetailsInterior(Clone)/";
		Assert.True(leader.Tap(Popup + "Tab1ButtonContainer"));
		Assert.True(leader.RunUntil(() => Count(leader, "GuildPlayerListItem(Clone)/NameLabel: ") == 2, 5f), leader.Show());
		Assert.Contains(Manage + "MembersLabel: Members: 2/20", leader.Show());
		Assert.True(leader.Tap(RowOf(leader, Manage + "ScrollRoot/Grid/", "GuildPlayerListItem(Clone)", "Brom")));
		leader.RunSeconds(0.5f);
		Assert.True(leader.Tap(Details + "ViewBaseGO"));
		Assert.True(leader.RunUntil(() => leader.ActiveSceneName() == "ViewPlayerScene" && leader.Show().Contains("ViewPlayerHUD(Clone)/UserName: Brom"), 15f), leader.Show());
		Assert.Contains("ViewPlayerHUD(Clone)/OpponentGuildLabel: Iron Wolves", leader.Show());
		Assert.Contains("fixture fixture_guildhall (e_building_guildhall_01)", leader.Show());
		Assert.True(leader.Tap(Hud + "ViewPlayerHUD(Clone)/HomeButton"));
		Assert.True(leader.RunUntil(() => leader.ActiveSceneName() == "MapScene" && !leader.Show().Contains("LoadingUI"), 15f), leader.Show());
		Assert.True(leader.RunUntil(() => GameHost.FindPath(Hud + "HUD(Clone)/Submenu/AllianceButton") != null, 10f), leader.Show());
		OpenAlliance(leader);
		Assert.True(leader.RunUntil(() => Count(leader, "GuildPlayerListItem(Clone)/NameLabel: ") == 2, 5f), leader.Show());
		Assert.True(leader.Tap(RowOf(leader, Manage + "ScrollRoot/Grid/", "GuildPlayerListItem(Clone)", "Brom")));
		leader.RunSeconds(0.5f);
		Assert.True(leader.Tap(Details + "PromoteButtonGO"));
		Confirm(leader, "promote");
		Assert.True(leader.RunUntil(() => leader.Show().Contains(Details + "RoleGO/PlayerRole: Officer"), 10f), leader.Show());
		Assert.True(leader.Tap(Details + "DemoteButtonGO"));
		Confirm(leader, "demote");
		Assert.True(leader.RunUntil(() => leader.Show().Contains(Details + "RoleGO/PlayerRole: Member"), 10f), leader.Show());
		Assert.True(leader.Tap(Details + "KickOutButtonGO"));
		Confirm(leader, "kick");
		Assert.True(leader.RunUntil(() => leader.Show().Contains("FlyupText(Clone)/Text: Brom was put out of the alliance."), 10f), leader.Show());
		Assert.True(leader.RunUntil(() => leader.Show().Contains(Manage + "MembersLabel: Members: 1/20"), 5f), leader.Show());
		leader.Quit();

		// Brom's next start finds him without an alliance.
		GameHost again = Play("b");
		OpenAlliance(again);
		Assert.Contains(Popup + "Tab2ButtonContainer/Label: Create", again.Show());
		again.Quit();
	}

	[Fact]
	public void TheLeaderEditsTheAllianceAndItsMessage()
	{
		const string Edit = Manage + "EditAnchorGO/GuildCreateEditInterior(Clone)/CreateEditContainerGO/";
		GameHost host = Named("a", "Aria");
		Found(host, "Iron Wolves", false);
		Assert.True(host.Tap(Manage + "EditGuildGO"));
		host.RunSeconds(1f);
		Assert.Contains(Edit + "AllianceTypeValue: Open", host.Show());
		Assert.True(host.Type(Edit + "Description Wolves only"));
		Assert.True(host.Tap(Edit + "AllianceTypeRight"));
		Assert.True(host.Tap(Edit + "EditFooterGO/SaveButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains("FlyupText(Clone)/Text: Iron Wolves was saved."), 10f), host.Show());
		Assert.True(host.RunUntil(() => host.Show().Contains(Manage + "PolicyLabel: Type: Invite"), 5f), host.Show());

		Assert.True(host.Tap(Manage + "EditMOTDGO"));
		Assert.True(host.Type(Manage + "MOTDInput Raid at dawn"));
		Assert.True(host.RunUntil(() => host.Show().Contains("FlyupText(Clone)/Text: Message saved."), 5f), host.Show());
		Assert.True(host.RunUntil(() => ServerState().Contains("\"MOTD\": \"Raid at dawn\"") && ServerState().Contains("\"Description\": \"Wolves only\""), 10f));
		host.Quit();
	}

	/// <summary>A server that keeps an alliance whose one place Cole holds, with his 500 honor; new players from that file.</summary>
	string ServerWithFullAlliance(string newPlayer)
	{
		string data = Path.Combine(m_Dir, "full");
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "state.json"), """
			{ "Guilds": { "g1": { "Id": "g1", "Name": "Full House", "JoinPolicy": "Open", "Level": 1, "Wallet": { "e_resource_guild_capacity": 1 },
				"Roster": [ { "PlayerId": "p1", "Role": "MASTER", "PlayerScreenName": "Cole", "TrophyCount": 500 } ] } } }
			""");
		return TestGame.RunServer("YOUR_SECRET_KEY", "--data", data, "--newplayer", Path.Combine(AppContext.BaseDirectory, "Data", newPlayer));
	}

	[Fact]
	public void TheAlliancesLeaderboardRanksAlliancesByTheirHonor()
	{
		const string Board = Hud + "PVPLeaderboardPopup(Clone)/";
		// A town in PvP (pvp-ada.json), whose HUD has the leaderboard button.
		GameHost host = Play("a", ServerWithFullAlliance("pvp-ada.json"));
		CreateAlliance(host, "Iron Wolves");
		Assert.True(host.RunUntil(() => host.Show().Contains(Manage + "GuildLabel: Iron Wolves"), 10f), host.Show());
		Assert.True(host.Tap(Popup + "CloseButton"));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Hud + "HUD(Clone)/PvpLeaderboardButton"), host.Show());
		host.RunSeconds(1f);
		Assert.True(host.Tap(Board + "GuildsTab"));
		Assert.True(host.RunUntil(() => Count(host, "GuildLeaderboardItem(Clone)/GuildNameLabel") == 2, 10f), host.Show());
		string board = host.Show();
		// Ada's alliance counts her 120 honor.
		Assert.True(Regex.IsMatch(board, "GuildNameLabel: Full House\n.*TotalHonorLabel: 500\n.*RankLabel: 1\n.*GuildNameLabel: Iron Wolves\n.*MembersCountLabel: 1/20\n.*TotalHonorLabel: 120\n.*RankLabel: 2\n", RegexOptions.Singleline), board);
		host.Quit();
	}

	[Fact]
	public void JoiningAFullAllianceEndsInTheGamesMessage()
	{
		string url = ServerWithFullAlliance("guilds.json");
		GameHost host = Play("a", url);
		OpenAlliance(host);
		SearchAndJoin(host, "Full", "GuildListItem(Clone)/MembersCountLabel: 1/1");
		host.RunSeconds(0.5f);
		Assert.Contains("FlyupText(Clone)/Text: This alliance is full.", host.Show());
		Assert.Contains(Popup + "Tab2ButtonContainer/Label: Create", host.Show());
		host.Quit();
	}

	const string Slot = Popup + "Tab4Container/Contents/GuildRentHeroInterior(Clone)/RentalScrollRoot/Grid/GuildHeroStorageItem(Clone)";

	/// <summary>
	/// Ada's game (pvp-ada.json: a town with heroes and an embassy) on the server keeping its data in that folder of the
	/// test's: she founds Iron Wolves and lends her magician from the alliance's heroes tab.
	/// </summary>
	GameHost AdaLendsHerMagician(string server)
	{
		GameHost host = Play("a", TestGame.RunServer(Path.Combine(m_Dir, server), "pvp-ada.json"));
		Found(host, "Iron Wolves", false);
		Assert.True(host.Tap(Popup + "Tab4ButtonContainer"));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Slot));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Hud + "QuestHeroSelectPopup(Clone)/Scroll/Grid/QuestHero_e_hero_magician_male"), host.Show());
		Assert.True(host.RunUntil(() => ServerState(server).Contains("\"HeroName\": \"Odo Ash\""), 10f), host.Show());
		return host;
	}

	[Fact]
	public void AMemberLendsAHeroToTheAllianceAndTakesItBack()
	{
		GameHost host = AdaLendsHerMagician("ada");
		Assert.Contains(Slot + "/PopulatedState/HeroDescription: Level 1 Magician", host.Show());
		Assert.Contains(Slot + "/PopulatedState/RentalLabel: Hired 0/3", host.Show());

		// Taken back at once: no full hour camped, no hire, nothing earned.
		Assert.True(host.Tap(Slot + "/PopulatedState/CollectButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains("(GuildRentalCollectPopup)"), 10f), host.Show());
		Assert.Contains(Hud + "GuildRentHeroCollectPopup(Clone)/CoinTimeLabel: 0", host.Show());
		Assert.True(host.Tap(Hud + "GuildRentHeroCollectPopup(Clone)/CollectButton"));
		Assert.True(host.RunUntil(() => !ServerState("ada").Contains("\"HeroName\": \"Odo Ash\""), 10f));
		Assert.Contains(Slot + "/TapToAddLabel: Lend a hero", host.Show());
		host.Quit();
	}

	[Fact]
	public void AGuildMateHiresTheLentHeroToLeadHisAttackAndTheLenderCollectsTheFee()
	{
		const string Army = Hud + "PVPChooseArmyPopupNew(Clone)/";
		string server = Path.Combine(m_Dir, "hire");
		GameHost ada = AdaLendsHerMagician("hire");
		ada.Quit();
		// Once the first server has saved Ada's last calls, the second one starts from what it saved.
		for (long saved = -1; File.GetLastWriteTimeUtc(Path.Combine(server, "state.json")).Ticks != saved; System.Threading.Thread.Sleep(1000))
			saved = File.GetLastWriteTimeUtc(Path.Combine(server, "state.json")).Ticks;

		// Brom (his PvP town with an embassy and a House of Intellect) joins, and picks her magician from the alliance's tab for
		// the guild's place among his leaders: its rental cost (level 1 of 10, times 500) paid.
		string url = TestGame.RunServer(server, "guild-hire.json");
		GameHost brom = Play("b", url);
		OpenAlliance(brom);
		SearchAndJoin(brom, "wolves", "GuildListItem(Clone)/GuildNameLabel: Iron Wolves");
		Assert.True(brom.RunUntil(() => brom.Show().Contains(Manage + "MembersLabel: Members: 2/20"), 10f), brom.Show());
		Assert.True(brom.Tap(Popup + "CloseButton"));
		brom.RunSeconds(1f);
		Assert.True(brom.Tap(Hud + "HUD(Clone)/PvpButton"), brom.Show());
		brom.RunSeconds(1f);
		Assert.True(brom.Tap(Army + "GuildHeader/GuildTab"), brom.Show());
		brom.RunSeconds(0.5f);
		Assert.Contains(Army + "HeroScroll/Grid/GuildHero_e_hero_magician_male/CharacterName: Ada", brom.Show());
		Assert.Contains(Army + "HeroScroll/Grid/GuildHero_e_hero_magician_male/CostLabel: 50", brom.Show());
		Assert.True(brom.Tap(Army + "HeroScroll/Grid/GuildHero_e_hero_magician_male"));
		brom.RunSeconds(0.5f);
		Assert.Contains("FlyupText(Clone)/Text: Your ally's hero joins your army!", brom.Show());
		Assert.Contains(Army + "Leaders/Grid/ada_magician_leader/BannerLabel: Level 1 Magician", brom.Show());
		// The heroes' tab lists his own heroes again.
		Assert.True(brom.Tap(Army + "GuildHeader/HeroTab"));
		brom.RunSeconds(0.5f);
		Assert.Contains(Army + "HeroScroll/Grid/QuestHero_e_hero_fighter_male/CharacterName: Brom Hale", brom.Show());
		Assert.True(brom.RunUntil(() => ServerState("hire").Contains("\"Fees\": 50"), 10f), brom.Show());
		Assert.Matches("\"TransientHeroes\": {\\s*\"ada_magician\"", ServerState("hire"));
		Assert.True(brom.Tap(Army + "CloseButton"));
		Assert.True(brom.RunUntil(() => brom.Show().Contains("HUD(Clone)/CoinLabel: 950"), 5f), brom.Show());
		brom.Quit();

		// Ada takes her magician back with the fee: the hire shows on its slot, and the collect pays it.
		ada = Play("a", url);
		OpenAlliance(ada);
		Assert.True(ada.Tap(Popup + "Tab4ButtonContainer"));
		ada.RunSeconds(1f);
		Assert.Contains(Slot + "/PopulatedState/RentalLabel: Hired 1/3", ada.Show());
		Assert.True(ada.Tap(Slot + "/PopulatedState/CollectButton"));
		Assert.True(ada.RunUntil(() => ada.Show().Contains("(GuildRentalCollectPopup)"), 10f), ada.Show());
		Assert.Contains(Hud + "GuildRentHeroCollectPopup(Clone)/CoinRentLabel: 50", ada.Show());
		Assert.True(ada.Tap(Hud + "GuildRentHeroCollectPopup(Clone)/CollectButton"));
		Assert.True(ada.RunUntil(() => ada.Show().Contains("HUD(Clone)/CoinLabel: 950"), 5f), ada.Show());
		ada.Quit();
	}
}
