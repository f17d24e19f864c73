/*
 * Builds a developer panel popup that lists debug actions in tabs and runs the one picked. Most
 * actions queue an admin transaction, change local game state directly, or open another popup.
 * Setup receives either a town HUD or a combat HUD and stores that one reference; later it decides
 * whether the bottom HUD is hidden and restored, and whether grants refresh the HUD. Nothing is
 * listed until OnIntroTweenComplete marks the intro finished and renders the general tab. Each tab
 * then hands a dictionary of key to [label, description] to RenderOptions, which rebuilds the
 * grid. Every option key matches the name of a public method on this class, and Close restores the
 * HUD and clears the static Instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.IO;

public class DeveloperPopup:PopupBehavior
{	
	/// <summary>
	/// Close resets this to null, so any code that checks it sees no open panel once the popup is
	/// gone.
	/// </summary>
	public static DeveloperPopup Instance = null;

	public UIGrid ScrollPanel;
	public UIPanel ScrollContainer;
	/// <summary>
	/// Set only by the town Setup overload. Close and DoGrant test it for null to tell town mode
	/// from combat mode.
	/// </summary>
	protected TownHUD HUD;
	/// <summary>
	/// Set only by the combat Setup overload. LTO prefers it over HUD when passing a HUD on to the
	/// offers popup.
	/// </summary>
	protected PvpCombatHUD CombatHUD;
	/// <summary>
	/// Gate for RenderOptions. Tab presses before the intro tween finishes render nothing, and
	/// OnIntroTweenComplete flips it and draws the general tab.
	/// </summary>
	protected bool tweenComplete = false;
	/// <summary>
	/// Static, so the count keeps growing across separate openings of the panel. SpawnUnit uses it
	/// for rig names, grid slots and depth.
	/// </summary>
	protected static int spawnCount = 0;
	
	/// <summary>
	/// Town entry point. It logs the current timescale, frame rate and delta settings, which makes
	/// the effect of SlowDown visible the next time the panel opens. It then hides the bottom HUD,
	/// which Close shows again.
	/// </summary>
	public void Setup(TownHUD HUD)
	{
		GameLog.warn("Timescale is " + Time.timeScale);
		GameLog.warn("Target framerate is " + Application.targetFrameRate);
		GameLog.warn("Fixed delta time is " + Time.fixedDeltaTime);
		GameLog.warn("Max delta time is " + Time.maximumDeltaTime);
		this.HUD = HUD;
		HUD.HideBottomHUD();
		doSetup();
		
	}

	/// <summary>
	/// Combat entry point. It leaves HUD null, so the bottom HUD is not touched and grants skip the
	/// HUD sync.
	/// </summary>
	public void Setup(PvpCombatHUD HUD)
	{
		this.CombatHUD = HUD;
		doSetup();
	}

	/// <summary>
	/// Shared tail of both Setup overloads. The scroll container is sized to the full active width
	/// and 500 units tall, centred horizontally: with an active width of 1024 the rect starts at x
	/// = 512. The UI manager is told the popup is ready only after sizing.
	/// </summary>
	protected void doSetup()
	{
		Camera camera = NGUITools.FindCameraForLayer(GameConstants.HUD_LAYER);
		ScrollContainer.SetRect(ServiceLocator.UIManager.ActiveWidth/2, 50f, ServiceLocator.UIManager.ActiveWidth, 500f);
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	/// <summary>
	/// Seven entries are always present. In the editor or the "dev" environment, 19 more are added,
	/// for 26 in total. Keys must stay equal to method names on this class, and the two strings
	/// become the button label and description.
	/// </summary>
	public Dictionary<string, string[]> GetGeneralOptions()
	{
		Dictionary<string, string[]> options = new Dictionary<string, string[]>();
		options["RestartApp"] = new string[] {"Restart App", "This simply restarts the app"};
		options["SaveAccount"] = new string[] {"Save Account", "Saves this account under a particular user name"};
		options["AssumeIdentity"] = new string[] {"Assume Identity", "Become another player"};
		options["ResetAccount"] = new string[] {"RESET ACCOUNT", "This will forget your account and restart the game from the FTUE"};
		options["LTO"] = new string[] {"Offers", "Show a menu of available offers"};
		options["TimeTracker"] = new string[] {"Time Tracker", "Shows time tracking info"};
		options["ClearCache"] = new string[] {"Clear Cache", "Clears the local disk cache"};

		

		if (GameConstants.isEditor || GameEnvironment.ENVIRONMENT == "dev")
		{
			options["ShowGPGSLB"] = new string[] {"Show Platform Leaderboard", "Show Platform Leaderboard"};
			options["ShowCheevos"] = new string[] {"Show Cheevos", "Shows platform achievements"};
			options["ResetCheevos"] = new string[] {"Reset Cheevos", "Only works on dev"};
			options["Narrative"] = new string[] {"Test Narrative", "Plays a test narrative"};
			options["ClearLTOState"] = new string[] {"Clear LTO State", "Clear all state tracking associated with LTOs"};
			options["InboxClear"] = new string[] {"Clear Inbox", "Clears the players inbox"};
			options["HarvestReady"] = new string[] {"Harvest Ready", "Makes all your harvest buildings ready to harvest"};
			options["ClearRepeatQuestCoolDowns"] = new string[] {"Clear Quest CDs", "Sets all RepeatQuests' cool downs to 0"};
			options["DemiGod"] = new string[] {"DemiGod", "Adds a bunch of stuff to this account"};
			options["ClearDebris"] = new string[] {"Clear Debris", "Clears all debris on the gameboard"};
			options["Regrow"] = new string[] {"Regrow", "Simulate a day's worth of regrowth"};
			options["GrantResources"] = new string[] {"Add Resources", "Add a variety of resources to your account"};
			options["AddDiamonds"] = new string[] {"+10000 Diamonds", "Add 10000 Diamonds to your account"};
			options["AddXP"] = new string[] {"+1000 XP", "Add 1000 XP to your account"};
			options["ZeroMe"] = new string[] {"Zero Me", "Zeroes out your coins and materials"};
			options["DesyncScore"] = new string[] {"Desync Score", "Simulate a score desync"};
			options["AddTrophies"] = new string[] {"+100 Trophies", "Adds 100 Trophies"};
			options["RemoveTrophies"] = new string[] {"-100 Trophies", "Removes 100 Trophies"};
			options["ResetDailyCounters"] = new string[] {"Reset Daily Counters", "Resets all daily counters (used by the shop in particular)"};
		}

		return options;
	}

	/// <summary>
	/// Battle appears only for players registered for PVP, giving seven or eight entries. The two
	/// "10 VS 10" labels are distinct options because their keys differ.
	/// </summary>
	public Dictionary<string, string[]> GetCombatOptions()
	{
		Dictionary<string, string[]> options = new Dictionary<string, string[]>();
		options["SavePVPAccount"] = new string[] {"Save PVP Account", "Saves this account under a particular user name with modifications for pvp"};

		if(GameState.Player.HasRegisteredForPVP)
		{
			options["Battle"] = new string[] {"Battle", "This allows you to battle a specific player"};
		}

		options["TestAbility"] = new string[] {"Test Ability", "Runs a hero ability test"};

		options["LargeBattle3"] = new string[] {"15 VS 15", "5f 5r 5m VS 5f 5r 5m"};
		options["SmallBattle"] = new string[] {"3 VS 3", "f m r VS f m r"};
		options["MediumBattle"] = new string[] {"5 VS 5", "2 f 2 r 1m VS 3f 1r 1m"};
		options["LargeBattle"] = new string[] {"10 VS 10", "10f VS 5r 5m"};
		options["LargeBattle2"] = new string[] {"10 VS 10", "3f 4r 3m VS 3f 4r 3m"};



		return options;
	}

	public void SimulateLoss()
	{
		AdminSimulateLossTransaction xAct = new AdminSimulateLossTransaction();
		xAct.queue();
	}

	/// <summary>
	/// Each name yields a key "Test" + name, for example "Envoy" gives "TestEnvoy", which is the
	/// method that option runs. Adding a name here needs a matching Test method.
	/// </summary>
	public Dictionary<string, string[]> GetShowCaseOptions()
	{
		List<string>cases = new List<string>(new string[] {
			"EndUser",
			"Shadowknight",
			"Arbiter",
			"Archmage",
			"Envoy",
			"Fighter",
			"Paladin",
		});

		// Assigning through the indexer means a repeated name would overwrite its earlier entry
		// rather than throw.
		Dictionary<string, string[]> options = new Dictionary<string, string[]>();
		foreach(string c in cases)
		{
			options["Test" + c] = new string[] {c, "Run a test combat using a " + c};
		}

		return options;
	}

	/// <summary>
	/// Forty entries: ClearStatues plus three tiers for each of thirteen statue kinds. Every key is
	/// the name of a method below that queues the matching build.
	/// </summary>
	public Dictionary<string, string[]> GetStatueOptions()
	{
		Dictionary<string, string[]> options = new Dictionary<string, string[]>();
		options["ClearStatues"] = new string[] {"Clear Statues", "Clear All Statues"};
		options["AttackHpTier1"] = new string[] {"Attacker Hp", "Tier 1"};
		options["AttackHpTier2"] = new string[] {"Attacker Hp", "Tier 2"};
		options["AttackHpTier3"] = new string[] {"Attacker Hp", "Tier 3"};
		options["AttackMagicTier1"] = new string[] {"Attacker Magic", "Tier 1"};
		options["AttackMagicTier2"] = new string[] {"Attacker Magic", "Tier 2"};
		options["AttackMagicTier3"] = new string[] {"Attacker Magic", "Tier 3"};
		options["AttackPhysTier1"] = new string[] {"Attacker Physical", "Tier 1"};
		options["AttackPhysTier2"] = new string[] {"Attacker Physical", "Tier 2"};
		options["AttackPhysTier3"] = new string[] {"Attacker Physical", "Tier 3"};
		options["DefenseHpTier1"] = new string[] {"Defense Hp", "Tier 1"};
		options["DefenseHpTier2"] = new string[] {"Defense Hp", "Tier 2"};
		options["DefenseHpTier3"] = new string[] {"Defense Hp", "Tier 3"};
		options["DefenseMagicTier1"] = new string[] {"Defense Magic", "Tier 1"};
		options["DefenseMagicTier2"] = new string[] {"Defense Magic", "Tier 2"};
		options["DefenseMagicTier3"] = new string[] {"Defense Magic", "Tier 3"};
		options["DefensePhysTier1"] = new string[] {"Defense Physical", "Tier 1"};
		options["DefensePhysTier2"] = new string[] {"Defense Physical", "Tier 2"};
		options["DefensePhysTier3"] = new string[] {"Defense Physical", "Tier 3"};
		options["StartingEnergy1"] = new string[] {"Starting Energy", "Tier 1"};
		options["StartingEnergy2"] = new string[] {"Starting Energy", "Tier 2"};
		options["StartingEnergy3"] = new string[] {"Starting Energy", "Tier 3"};
		options["BonusGem1"] = new string[] {"Bonus Statue Shards", "Tier 1"};
		options["BonusGem2"] = new string[] {"Bonus Statue Shards", "Tier 2"};
		options["BonusGem3"] = new string[] {"Bonus Statue Shards", "Tier 3"};
		options["BonusResource1"] = new string[] {"Bonus PVP Resources", "Tier 1"};
		options["BonusResource2"] = new string[] {"Bonus PVP Resources", "Tier 2"};
		options["BonusResource3"] = new string[] {"Bonus PVP Resources", "Tier 3"};
		options["ResourceHarvest1"] = new string[] {"Harvest Bonus", "Tier 1"};
		options["ResourceHarvest2"] = new string[] {"Harvest Bonus", "Tier 2"};
		options["ResourceHarvest3"] = new string[] {"Harvest Bonus", "Tier 3"};
		options["ArchonHarvest1"] = new string[] {"Archon Bonus", "Tier 1"};
		options["ArchonHarvest2"] = new string[] {"Archon Bonus", "Tier 2"};
		options["ArchonHarvest3"] = new string[] {"Archon Bonus", "Tier 3"};
		options["CoinHarvest1"] = new string[] {"Coin Bonus", "Tier 1"};
		options["CoinHarvest2"] = new string[] {"Coin Bonus", "Tier 2"};
		options["CoinHarvest3"] = new string[] {"Coin Bonus", "Tier 3"};
		options["FoodHarvest1"] = new string[] {"Food Bonus", "Tier 1"};
		options["FoodHarvest2"] = new string[] {"Food Bonus", "Tier 2"};
		options["FoodHarvest3"] = new string[] {"Food Bonus", "Tier 3"};



		return options;
	}

	public void ClearStatues()
	{
		AdminClearStatuesTransaction xAct = new AdminClearStatuesTransaction();
		xAct.queue();
	}

	/// <summary>
	/// The statue build methods pass a two-digit group code, a tier and a kind. Harvest kinds use
	/// "02", starting energy and bonus kinds use "03", defense kinds use "01" and attack kinds use
	/// "00".
	/// </summary>
	public void ResourceHarvest1()
	{
		new AdminBuildStatuesTransaction("02", "tier1", "harvestall").queue();
	}
	public void ResourceHarvest2()
	{
		new AdminBuildStatuesTransaction("02", "tier2", "harvestall").queue();
	}
	public void ResourceHarvest3()
	{
		new AdminBuildStatuesTransaction("02", "tier3", "harvestall").queue();
	}

	public void CoinHarvest1()
	{
		new AdminBuildStatuesTransaction("02", "tier1", "harvestcoin").queue();
	}
	public void CoinHarvest2()
	{
		new AdminBuildStatuesTransaction("02", "tier2", "harvestcoin").queue();
	}
	public void CoinHarvest3()
	{
		new AdminBuildStatuesTransaction("02", "tier3", "harvestcoin").queue();
	}

	public void FoodHarvest1()
	{
		new AdminBuildStatuesTransaction("02", "tier1", "harvestfood").queue();
	}
	public void FoodHarvest2()
	{
		new AdminBuildStatuesTransaction("02", "tier2", "harvestfood").queue();
	}
	public void FoodHarvest3()
	{
		new AdminBuildStatuesTransaction("02", "tier3", "harvestfood").queue();
	}

	public void ArchonHarvest1()
	{
		new AdminBuildStatuesTransaction("02", "tier1", "harvestarchon").queue();
	}
	public void ArchonHarvest2()
	{
		new AdminBuildStatuesTransaction("02", "tier2", "harvestarchon").queue();
	}
	public void ArchonHarvest3()
	{
		new AdminBuildStatuesTransaction("02", "tier3", "harvestarchon").queue();
	}


	public void StartingEnergy1()
	{
		new AdminBuildStatuesTransaction("03", "tier1", "bonusenergy").queue();
	}
	public void StartingEnergy2()
	{
		new AdminBuildStatuesTransaction("03", "tier2", "bonusenergy").queue();
	}
	public void StartingEnergy3()
	{
		new AdminBuildStatuesTransaction("03", "tier3", "bonusenergy").queue();
	}

	public void BonusGem1()
	{
		new AdminBuildStatuesTransaction("03", "tier1", "bonusgem").queue();
	}
	public void BonusGem2()
	{
		new AdminBuildStatuesTransaction("03", "tier2", "bonusgem").queue();
	}
	public void BonusGem3()
	{
		new AdminBuildStatuesTransaction("03", "tier3", "bonusgem").queue();
	}

	public void BonusResource1()
	{
		new AdminBuildStatuesTransaction("03", "tier1", "bonusresource").queue();
	}
	public void BonusResource2()
	{
		new AdminBuildStatuesTransaction("03", "tier2", "bonusresource").queue();
	}
	public void BonusResource3()
	{
		new AdminBuildStatuesTransaction("03", "tier3", "bonusresource").queue();
	}

	public void DefenseHpTier1()
	{
		new AdminBuildStatuesTransaction("01", "tier1", "defensehp").queue();
	}
	public void DefenseHpTier2()
	{
		new AdminBuildStatuesTransaction("01", "tier2", "defensehp").queue();
	}
	public void DefenseHpTier3()
	{
		new AdminBuildStatuesTransaction("01", "tier3", "defensehp").queue();
	}


	public void DefenseMagicTier1()
	{
		new AdminBuildStatuesTransaction("01", "tier1", "defensemagic").queue();
	}
	public void DefenseMagicTier2()
	{
		new AdminBuildStatuesTransaction("01", "tier2", "defensemagic").queue();
	}
	public void DefenseMagicTier3()
	{
		new AdminBuildStatuesTransaction("01", "tier3", "defensemagic").queue();
	}


	public void DefensePhysTier1()
	{
		new AdminBuildStatuesTransaction("01", "tier1", "defensephysical").queue();
	}
	public void DefensePhysTier2()
	{
		new AdminBuildStatuesTransaction("01", "tier2", "defensephysical").queue();
	}
	public void DefensePhysTier3()
	{
		new AdminBuildStatuesTransaction("01", "tier3", "defensephysical").queue();
	}


	public void AttackHpTier1()
	{
		new AdminBuildStatuesTransaction("00", "tier1", "attackhp").queue();
	}
	public void AttackHpTier2()
	{
		new AdminBuildStatuesTransaction("00", "tier2", "attackhp").queue();
	}
	public void AttackHpTier3()
	{
		new AdminBuildStatuesTransaction("00", "tier3", "attackhp").queue();
	}


	public void AttackMagicTier1()
	{
		new AdminBuildStatuesTransaction("00", "tier1", "attackmagic").queue();
	}
	public void AttackMagicTier2()
	{
		new AdminBuildStatuesTransaction("00", "tier2", "attackmagic").queue();
	}
	public void AttackMagicTier3()
	{
		new AdminBuildStatuesTransaction("00", "tier3", "attackmagic").queue();
	}

	public void AttackPhysTier1()
	{
		new AdminBuildStatuesTransaction("00", "tier1", "attackphysical").queue();
	}
	public void AttackPhysTier2()
	{
		new AdminBuildStatuesTransaction("00", "tier2", "attackphysical").queue();
	}
	public void AttackPhysTier3()
	{
		new AdminBuildStatuesTransaction("00", "tier3", "attackphysical").queue();
	}

	/// <summary>
	/// Closes the panel after asking the chat service to reconnect.
	/// </summary>
	public void ReconnectChat()
	{
		ServiceLocator.Chat.Reconnect();
		Close();
	}

	public void SendChat()
	{
		// Sends a guild broadcast update from the local player's guild.
		GameState.Player.Guild.BroadcastUpdate();
	}

	public void ReceiveChat()
	{
		AdminTestChatReceiveMessage xact = new AdminTestChatReceiveMessage();
		xact.queue();
	}

	/// <summary>
	/// Looks up a fixed screen name on the server. The result arrives through OnXactReturned, which
	/// is registered as the success callback before queuing.
	/// </summary>
	public void BattleTest()
	{
		string screenName = "SampleTester04";

		AdminFindScreenNameTransaction xAct = new AdminFindScreenNameTransaction(screenName);
		xAct.SuccessCallback = OnXactReturned;
		xAct.queue();
	}

	/// <summary>
	/// Callback for the screen-name lookup. When the user is found, it plays a stinger, seeds a
	/// battle result with the found user id as attacker, and queues the army-selection popup before
	/// closing. Otherwise it only shows an error flyup naming the screen name, and the panel stays
	/// open.
	/// </summary>
	public void OnXactReturned(BaseTransaction baseXact)
	{
		AdminFindScreenNameTransaction xAct = baseXact as AdminFindScreenNameTransaction;

		if(xAct.Found)
		{
			ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");
			PvpBattleResult result = new PvpBattleResult();
			result.AttackerId = xAct.UserId;

			AttackPopup popup = ServiceLocator.UIManager.QueuePopup<AttackPopup>("PVPChooseArmyPopupNew", true, true, -1);
			popup.Setup(result);
			Close();
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText("Couldn't find a user with screen name " + xAct.ScreenName, FlyupTextBehavior.ERROR);		
		}
	}

	public void Regrow()
	{
		AdminRegrowTransaction xAct = new AdminRegrowTransaction();
		xAct.queue();
	}

	public void ForceSync()
	{
		AdminForceSyncTransaction xAct = new AdminForceSyncTransaction();
		xAct.queue();
	}

	public void GetGuildRecommendations()
	{
		ROGuildGetRecommendations xAct = new ROGuildGetRecommendations();
		xAct.queue();
	}

	/// <summary>
	/// Opens the developer offers popup, passing the combat HUD when there is one and otherwise the
	/// town HUD, then closes this panel.
	/// </summary>
	public void LTO()
	{
		DeveloperLTOPopup popup = ServiceLocator.UIManager.QueuePopup<DeveloperLTOPopup>("DeveloperLTOPopup");

		if(CombatHUD != null)
		{
			popup.Setup(CombatHUD);			
		}
		else
		{
			popup.Setup(HUD);
		}


		Close();
	}


	/// <summary>
	/// Creates a guild with fixed name, colours, description, open recruiting and a 100-trophy
	/// minimum. The secondary colour is passed as an empty string, and it comes last in the
	/// constructor's argument order.
	/// </summary>
	public void CreateGuild()
	{
		string name = "QuareNex's Awesome Guild 2";
		string icon = "Chevron";
		string primaryColor = "002EB8";
		string secondaryColor = "";
		string accentColor = "33FF66";
		string description = "Obviously the best of guilds";
		string recruitingStatus = "Open";
		int minTrophies = 100;


		CreateGuildTransaction xAct = new CreateGuildTransaction(name, icon, primaryColor, accentColor, description, recruitingStatus, minTrophies, secondaryColor);
		xAct.queue();
	}

	public void LeaveGuild()
	{
		LeaveGuildTransaction xAct = new LeaveGuildTransaction();
		xAct.queue();
	}

	public void ClearSentGuildInvites()
	{
		AdminClearSentGuildInvitesTransaction xAct = new AdminClearSentGuildInvitesTransaction();
		xAct.queue();
	}


	/// <summary>
	/// Requests an exchange of 10 food, naming this popup and a method name as the callback target,
	/// then closes the panel.
	/// </summary>
	public void CurrencyExchange()
	{
		string resourceId = "e_resource_food";
		int amount = 10;
		ServiceLocator.UIManager.ExchangeCurrency(resourceId, amount, this, "DoNothing");

		Close();
	}

	/// <summary>
	/// Routes a fixed message through the main game's panic handler.
	/// </summary>
	public void Panic()
	{
		ServiceLocator.MainGame.Panic("Panick!!"); 
	}

	public void ShowGPGSLB()
	{
		PlayGameServices.showLeaderboard("LEADERBOARD_ID_PLACEHOLDER");
	}

	public void SyncDefense()
	{
		ServiceLocator.PvpManager.SyncDefense(true);
		Close();
	}

	/// <summary>
	/// Takes the offer component from a fixed entity template and makes it the current limited-time
	/// offer, without going through any server transaction.
	/// </summary>
	public void ForceLTO()
	{

		string id = "e_lto_rogue_pack";
		GameObject article = ServiceLocator.EntityTemplates.getEntityTemplateByName(id);
		ServiceLocator.LtoManager.CurrentOffer = article.GetComponent<LimitedTimeOfferComponent>();
	}

	public void InboxHero()
	{
		AdminInboxHeroMessageTransaction xAct = new AdminInboxHeroMessageTransaction();
		xAct.queue();
		Close();
	}

	public void InboxEvent()
	{
		AdminInboxEventMessageTransaction xAct = new AdminInboxEventMessageTransaction();
		xAct.queue();
		Close();
	}

	/// <summary>
	/// Flips the on-demand flag and shows its new value in a flyup, so pressing twice returns to
	/// the original setting.
	/// </summary>
	public void LNScheduling()
	{
		ServiceLocator.LocalNotifManager.UseOnDemand = !ServiceLocator.LocalNotifManager.UseOnDemand;

		ServiceLocator.UIManager.ShowFlyupText("LN ON DEMAND: " + ServiceLocator.LocalNotifManager.UseOnDemand);
	}

	public void LNSchedule()
	{
		ServiceLocator.LocalNotifManager.ReallyScheduleAllNotifs();
	}

	public void InboxResource()
	{
		AdminInboxResourceMessageTransaction xAct = new AdminInboxResourceMessageTransaction();
		xAct.queue();
		Close();
	}

	public void InboxFill()
	{
		AdminInboxFillTransaction xAct = new AdminInboxFillTransaction();
		xAct.queue();
		Close();
	}

	public void InboxClear()
	{
		AdminInboxClearTransaction xAct = new AdminInboxClearTransaction();
		xAct.queue();
		Close();
	}

	/// <summary>
	/// Resets the last harvest time to 0 locally for every fixture that has harvest data and whose
	/// template has a HarvestComponent. It then queues the server-side transaction so the client
	/// shows the buildings ready straight away.
	/// </summary>
	public void HarvestReady()
	{
		foreach(KeyValuePair<string, EntityPersistentData> pair in GameState.Map.Fixtures)
		{
			if(pair.Value.Harvest != null)
			{
				GameObject etObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(pair.Value.EntityTemplateId);
				HarvestComponent ready = etObj.GetComponent<HarvestComponent>();

				if(ready != null)
				{
					pair.Value.Harvest.LastHarvestTime = 0;
				}
			}
		}

		AdminHarvestReadyTransaction xAct = new AdminHarvestReadyTransaction();
		xAct.queue();
		Close();
	}

	/// <summary>
	/// Counter keys ending in "_completetime" mark quest completion times. Dropping that suffix's
	/// length from the end gives the quest name, for example "q_daily_completetime" becomes
	/// "q_daily". Only repeat quests are collected first and zeroed afterwards, so SetCounterValue
	/// never runs while Counters is being enumerated. The server is then told to do the same.
	/// </summary>
	public void ClearRepeatQuestCoolDowns()
	{
		List<string> cougars = new List<string>();
		
		foreach(KeyValuePair<string, double> pair in GameState.Player.Counters)
		{
			if(pair.Key.Contains("_completetime"))
			{
				string questName = pair.Key.Substring(0, pair.Key.Length - "_completetime".Length);

				if(ServiceLocator.QuestManager.IsQuestRepeat(questName))
				{
					cougars.Add(pair.Key);
				}					
			}
		}
		
		foreach(string countername in cougars)
		{
			GameState.Player.SetCounterValue(countername, 0);
		}


		ClearRepeatQuestCoolDownsTransaction xAct = new ClearRepeatQuestCoolDownsTransaction();
		xAct.queue();
		Close();
	}

	/// <summary>
	/// Closes before recording a raffle ticket with a fixed id and a count of 3.
	/// </summary>
	public void Raffle()
	{
		Close();
		ServiceLocator.Raffle.RecordRaffleTicket("quarenex_test", 3);
	}

	/// <summary>
	/// Closes the panel first, then fires the "OnScriptedUX" trigger with the test narrative
	/// template so the narrative plays without the panel on top.
	/// </summary>
	public void Narrative()
	{
		Close();
		string narId = "e_uxscript_test_narrative";
		GameObject narEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(narId);;
		ServiceLocator.TriggerManager.HandleTrigger(narEt, "OnScriptedUX");
	}

	/// <summary>
	/// The same opponent-finder popup serves four debug flows, chosen by the mode constant passed
	/// to Setup. This one saves the current account blob.
	/// </summary>
	public void SaveAccount()
	{
		FindOpponentPopup popup = ServiceLocator.UIManager.QueuePopup<FindOpponentPopup>("PVPFindOpponentPopup");
		popup.Setup(FindOpponentPopup.SAVE_BLOB_MODE);
		Close();
	}

	public void SavePVPAccount()
	{
		FindOpponentPopup popup = ServiceLocator.UIManager.QueuePopup<FindOpponentPopup>("PVPFindOpponentPopup");
		popup.Setup(FindOpponentPopup.SAVE_PVP_BLOB_MODE);
		Close();
	}

	public void AssumeIdentity()
	{
		FindOpponentPopup popup = ServiceLocator.UIManager.QueuePopup<FindOpponentPopup>("PVPFindOpponentPopup");
		popup.Setup(FindOpponentPopup.ASSUME_IDENTITY_MODE);
		Close();
	}

	public void Battle()
	{
		FindOpponentPopup popup = ServiceLocator.UIManager.QueuePopup<FindOpponentPopup>("PVPFindOpponentPopup");
		popup.Setup(FindOpponentPopup.FIND_OPPONENT_MODE);
		Close();
	}

	public void ReportInventory()
	{
		ServiceLocator.InventoryReportingManager.Report();
	}

	/// <summary>
	/// Zeroes each resource by granting the negative of its current value: 250 coins leads to a
	/// grant of -250. The nested loops cover statue resources 00 to 03 at tiers 1 to 3, which is
	/// twelve ids from "e_resource_statue_00_tier1" to "e_resource_statue_03_tier3". The server
	/// transaction is queued after the local changes.
	/// </summary>
	public void ZeroMe()
	{
		GameState.Player.GrantResource("e_resource_coin", -1.0 * GameState.Player.GetResourceValue("e_resource_coin"));
		GameState.Player.GrantResource("e_resource_upgradematerials", -1.0 * GameState.Player.GetResourceValue("e_resource_upgradematerials"));
		GameState.Player.GrantResource("e_resource_food", -1.0 * GameState.Player.GetResourceValue("e_resource_food"));
		
		for(int t=0;t<4;t++)
		{
			for(int i=1;i<4;i++)
			{
				string resource = "e_resource_statue_0" + t + "_tier" + i;
				GameState.Player.GrantResource(resource, -1.0 * GameState.Player.GetResourceValue(resource));
			}				
		}

		AdminZeroMeTransaction xAct = new AdminZeroMeTransaction();
		xAct.queue();
	}

	public void ShowCheevos()
	{
		PlayGameServices.showAchievements();
		Close();
	}
	public void ResetCheevos()
	{
		ServiceLocator.PlatformGamingNetworkManager.ResetAchievements();
	}
		
	/// <summary>
	/// Opens the test popup immediately rather than through the queue, then closes this panel.
	/// </summary>
	public void TestPopup()
	{
		TestPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<TestPopup>("TestPopup");
		popup.Setup();
		Close();
	}
	
	public void TimeTracker()
	{
		LoadTimesPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<LoadTimesPopup>("LoadTimesPopup");
		popup.Setup();
		Close();
	}
	
	/// <summary>
	/// Recursively deletes the cached assets folder under the persistent data path and zeroes the
	/// fast-cache size. Any exception, such as the folder being missing, is logged; in that case
	/// the size is left unchanged and the panel stays open, because both later steps come after the
	/// delete.
	/// </summary>
	public void ClearCache()
	{
		try
		{
			Directory.Delete(Application.persistentDataPath + "/assets", true);
			GameConstants.FAST_CACHE_SIZE = 0;
			Close();
		}
		catch(Exception e)
		{
			GameLog.warn("Could not clear cache: " + e.Message);
		}
	}

	public void ClearDebris()
	{
		AdminClearAllDebrisTransaction xAct = new AdminClearAllDebrisTransaction();
		xAct.queue();
	}

	public void ClearLTOState()
	{
		AdminClearLTOStateTransaction xAct = new AdminClearLTOStateTransaction();
		xAct.queue();
	}


	public void DemiGod()
	{
		AdminDemiGodMe xAct = new AdminDemiGodMe();
		xAct.queue();
	}

	/// <summary>
	/// Clears the current script id and switches the combat manager to version 2 before starting
	/// the small test combat with no extra troop list.
	/// </summary>
	public void NewCombat()
	{
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.CombatManager.CombatVersion = 2;
		ServiceLocator.PvpManager.StartCombat("e_combat_test_small_new", new List<string>());
	}

	/// <summary>
	/// Turns on quick charge before starting the ability test combat. The flag stays on afterwards
	/// until another test sets it.
	/// </summary>
	public void TestAbility()
	{
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.CombatManager.QuickCharge = true;
		ServiceLocator.PvpManager.StartCombat("e_combat_test_ability", new List<string>());
	}

	/// <summary>
	/// The trait-mode methods set one combat manager mode and show a flyup naming it. Hero and
	/// creature modes are stored separately.
	/// </summary>
	public void HeroAuto()
	{
		ServiceLocator.CombatManager.HeroTraitMode = CombatManager.TraitMode.Auto;
		ServiceLocator.UIManager.ShowFlyupText("Hero Traits: AUTO");
	}

	public void HeroButton()
	{
		ServiceLocator.CombatManager.HeroTraitMode = CombatManager.TraitMode.Button;
		ServiceLocator.UIManager.ShowFlyupText("Hero Traits: BUTTON");
	}

	public void HeroTap()
	{
		ServiceLocator.CombatManager.HeroTraitMode = CombatManager.TraitMode.Tap;
		ServiceLocator.UIManager.ShowFlyupText("Hero Traits: TAP");
	}

	public void HeroQueue()
	{
		ServiceLocator.CombatManager.HeroTraitMode = CombatManager.TraitMode.Queue;
		ServiceLocator.UIManager.ShowFlyupText("Hero Traits: QUEUE");
	}

	public void CreatureAuto()
	{
		ServiceLocator.CombatManager.CreatureTraitMode = CombatManager.TraitMode.Auto;
		ServiceLocator.UIManager.ShowFlyupText("Critter Traits: AUTO");
	}

	public void CreatureButton()
	{
		ServiceLocator.CombatManager.CreatureTraitMode = CombatManager.TraitMode.Button;
		ServiceLocator.UIManager.ShowFlyupText("Critter Traits: BUTTON");
	}

	public void CreatureTap()
	{
		ServiceLocator.CombatManager.CreatureTraitMode = CombatManager.TraitMode.Tap;
		ServiceLocator.UIManager.ShowFlyupText("Critter Traits: TAP");
	}

	/// <summary>
	/// Each test battle sets the LeaderMax counter to 5 and clears the current script id before
	/// starting its fixed combat template with an empty list.
	/// </summary>
	public void SmallBattle()
	{
		GameState.Player.Counters["LeaderMax"] = 5;
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.PvpManager.StartCombat("e_combat_test_small", new List<string>());
	}
	public void MediumBattle()
	{
		GameState.Player.Counters["LeaderMax"] = 5;
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.PvpManager.StartCombat("e_combat_test_medium", new List<string>());
	}


	public void LargeBattle()
	{
		GameState.Player.Counters["LeaderMax"] = 5;
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.PvpManager.StartCombat("e_combat_test_large", new List<string>());
	}
	public void LargeBattle2()
	{
		GameState.Player.Counters["LeaderMax"] = 5;
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.PvpManager.StartCombat("e_combat_test_large_02", new List<string>());
	}


	public void LargeBattle3()
	{
		GameState.Player.Counters["LeaderMax"] = 5;
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.PvpManager.StartCombat("e_combat_test_large_03", new List<string>());
	}

	/// <summary>
	/// Drops the target frame rate to 2 and runs game time at a tenth of normal speed. These values
	/// persist after the panel closes, until something else resets them.
	/// </summary>
	public void SlowDown()
	{
		Application.targetFrameRate = 2;
		Time.timeScale = 0.1f;
		QualitySettings.vSyncCount  = 15;
	}

	/// <summary>
	/// Sets the three rush-related counters to 1 locally, then queues the matching server reset.
	/// </summary>
	public void ResetFreeRush()
	{
		int value = 1;
		GameState.Player.SetCounterValue("RecruitStarted", value);
		GameState.Player.SetCounterValue("RecruitFinished", value);
		GameState.Player.SetCounterValue("ProcessingFinished", value);

		AdminResetFreeRushesTransaction xAct = new AdminResetFreeRushesTransaction();
		xAct.queue();
	}

	/// <summary>
	/// The keys are copied into a list before writing, so the loop never assigns into the
	/// dictionary it is enumerating. Afterwards, every key present in Tickers is removed from
	/// DailyCounters, and the server reset is queued.
	/// </summary>
	public void ResetDailyCounters()
	{
		List<string> keys = new List<string>(GameState.Player.DailyCounters.Keys);

		foreach(string key in keys)
		{
			GameState.Player.DailyCounters[key] = 0;
		}

		keys = new List<string>(GameState.Player.Tickers.Keys);

		foreach(string key in keys)
		{
			GameState.Player.DailyCounters.Remove(key);
		}
		AdminResetDailyCountersTransaction xAct = new AdminResetDailyCountersTransaction();
		xAct.queue();
	}

	/// <summary>
	/// Spawns five hero rigs per call into the map scene's fixture container, each numbered by the
	/// static spawnCount. The slot index is (spawnCount + 1) mod 10, and each full row of ten
	/// shifts x back by 51. At spawnCount 0: row 0, index 1, x = 3441, y = 2071, z = -2000. At
	/// spawnCount 9: row 1, index 0, x = 3339, y = 2103, z = -2090. The z value falls by 10 per
	/// spawn, so later rigs sort in front.
	/// </summary>
	public void SpawnUnit()
	{
		for(int i=0;i<5;i++)
		{
			ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Mine_01");
			AssetComponent alloverCenter = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_hero_assassin_male").GetComponent<AssetComponent>();
			JuiceboxCharacterController jcc = JuiceboxCharacterController.LoadCharacter(alloverCenter);
			GameObject hero = jcc.gameObject;
			MapScene ms = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
			hero.name = "Test Rig #" + spawnCount;
			hero.transform.position = Vector3.zero;
			hero.transform.localScale = new Vector3(0.6f, 0.6f, 1);
			hero.transform.parent = ms.FixtureContainer.transform;
			
			float xPiece = 3390;
			float yPiece = 2103;
			float row = Mathf.Floor((spawnCount+1) / 10f);
			float index = (spawnCount+1) % 10;
			xPiece -= (row * 51);
			yPiece -= (row * 32);
			hero.transform.localPosition = new Vector3(xPiece + (51*index), 2103-(32*index), (-2000-10*spawnCount));
			CreatureRigComponent crc = hero.AddComponent<CreatureRigComponent>();
			spawnCount++;
			ServiceLocator.UIManager.ShowFlyupText("Spawned " + spawnCount + " Total Characters", new Color(219/255f,245/255f,248/255f));

			crc.EntityTemplateId = "e_hero_story_firstmagician";
			// Playing the default animation and fading in wait for the Init callback, so they run
			// only once the rig has finished initialising.
			crc.Init("Idle_1", () =>
		           {
						crc.PlayDefaultAnimation();
						crc.FadeIn(0.25f);
		           });
		}


	}

	/// <summary>
	/// The back-quote key closes the panel while it is open.
	/// </summary>
	public void Update()
	{
		if(Input.GetKeyDown(KeyCode.BackQuote))
		{
			Close();
		}
	}

	/// <summary>
	/// Called when the intro tween finishes. It opens the RenderOptions gate and then draws the
	/// general tab, in that order, because rendering before the flag is set would return early.
	/// </summary>
	public void OnIntroTweenComplete()
	{
		tweenComplete = true;
		OpenGeneralTab();
	}

	public void AddXP()
	{
		DoGrant("e_resource_accountxp", 1000);
	}

	public void AddTrophies()
	{
		ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Coins_02");
		DoGrant("e_resource_pvp_trophy", 100);
	}

	public void RemoveTrophies()
	{
		ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Coins_02");
		DoGrant("e_resource_pvp_trophy", -100);
	}
	

	public void AddDiamonds()
	{
		ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Coins_02");
		DoGrant("e_resource_premium", 10000);
	}

	/// <summary>
	/// Applies the grant locally first, then refreshes the town HUD when there is one, then queues
	/// the same resource and amount to the server. The amount may be negative, as RemoveTrophies
	/// passes -100.
	/// </summary>
	public void DoGrant(string resource, int amount)
	{
		Grant grant = new Grant();
		grant.GrantType = "ResourceGrant";
		grant.EntityTemplateId = resource;
		grant.Value = amount;
		grant.Source = "admin";
		grant.SourceId = "DevPanel";
		ServiceLocator.Rewards.DoGrant(grant);

		if(HUD != null)
		{
			HUD.SyncHUD(false);
		}

		AdminGrantResourceTransaction xAct = new AdminGrantResourceTransaction(resource, amount);
		xAct.queue();
	}

	/// <summary>
	/// Grants 7 of each of the twelve statue resources (groups 00 to 03, tiers 1 to 3). It then
	/// grants coin, food and materials equal to each one's capacity value, truncated to int, so a
	/// capacity of 5000.7 grants 5000.
	/// </summary>
	public void GrantResources()
	{
		GameLog.warn("Adding resources");
		ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Coins_02");

		for(int t=0;t<4;t++)
		{
			for(int i=1;i<4;i++)
			{
				string statue = "e_resource_statue_0" + t + "_tier" + i;
				DoGrant(statue, 7);
			}				
		}

		DoGrant("e_resource_coin", (int)GameState.Player.GetResourceValue("e_resource_coin_capacity"));
		DoGrant("e_resource_food", (int)GameState.Player.GetResourceValue("e_resource_food_capacity"));
		DoGrant("e_resource_upgradematerials", (int)GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity"));
	}

	/// <summary>
	/// Closes the panel and asks for confirmation. The reset only happens if the main game's
	/// OnResetConfirmed is invoked from the popup's button.
	/// </summary>
	public void ResetAccount()
	{
		GameLog.warn("Player requested account reset");
		Close();
		OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
		popup.Setup("Reset Account?", "[FF0000]Are you sure you want to reset your account?", "YEP", ServiceLocator.MainGame, "OnResetConfirmed");
	}

	public void RateApp()
	{
		Close();
		ServiceLocator.AppReview.PromptAppReview();
	}

	public void TestFlyup()
	{
		string message = "test";
		Color color = new Color(255/255f,255/255f,255/255f);
		string entityTemplateId = "e_hero_bard_female";
		ServiceLocator.UIManager.ShowFlyupTextForResource(message, color, entityTemplateId);
	}

	/// <summary>
	/// Closes the panel, then shows the daily bonus popup with the current bonus list.
	/// </summary>
	public void DailyBonus()
	{
		Close();
		List<DailyBonusElement> dailyBonuses = ServiceLocator.DailyBonusManager.GetDailyBonuses();
		DailyBonusPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<DailyBonusPopup>("DailyBonusPopup", true, true);
		popup.Setup(dailyBonuses);
	}

	public void RestartApp()
	{
		ServiceLocator.MainGame.Restart();
	}

	public void WebViewDemo()
	{
	}

	/// <summary>
	/// Does nothing until the intro tween has completed. Old rows are removed with DestroyImmediate
	/// rather than a deferred destroy, so Reposition in the same frame does not lay out stale
	/// entries. Each option gets a "DeveloperItem" prefab initialised with this panel, the key, the
	/// label and the description, named "Dev_" plus the key, and its scale is reset to one after
	/// parenting.
	/// </summary>
	protected void RenderOptions(Dictionary<string, string[]> opts)
	{
		if(!tweenComplete)
		{
			return;
		}

		foreach(Transform t in ScrollPanel.GetChildList())
		{
			ScrollPanel.RemoveChild(t);
			DestroyImmediate(t.gameObject);
		}

		foreach(KeyValuePair<string, string[]> pair in opts)
		{
			string tab = pair.Key;
			GameObject rot = ServiceLocator.ResourceCache.FetchPrefabFromDisk("DeveloperItem");
			DeveloperItemEntry entry = rot.GetComponent<DeveloperItemEntry>();
			entry.Init(this.gameObject, tab, pair.Value[0], pair.Value[1]);
			rot.name = "Dev_" + tab;
			ScrollPanel.gameObject.AddChild(rot);
			rot.transform.localScale = Vector3.one;
		}

		ScrollPanel.Reposition();
	}


	public void OpenGeneralTab()
	{
		RenderOptions(GetGeneralOptions());
	}

	
	public void OpenCombatTab()
	{
		RenderOptions(GetCombatOptions());
	}

	public void OpenQuareNexTab()
	{
		RenderOptions(GetShowCaseOptions());
	}

	public void OpenStatues()
	{
		RenderOptions(GetStatueOptions());
	}
	
	
	
	/// <summary>
	/// Shows the bottom HUD again only in town mode, clears the static Instance, and then lets the
	/// base class close the popup.
	/// </summary>
	public override void Close()
	{
		if(HUD != null)
		{
			HUD.ShowBottomHUD();
		}

		Instance = null;
		base.Close();
	}

	public void TestEnvoy()
	{
		TestCombatScript("e_combat_test_envoy");
	}

	public void TestArchmage()
	{
		TestCombatScript("e_combat_test_archmage");
	}

	public void TestPaladin()
	{
		TestCombatScript("e_combat_test_paladin");
	}

	public void TestFighter()
	{
		TestCombatScript("e_combat_test_fighter");
	}

	public void DesyncScore()
	{
		AdminDesyncScoreTransaction xAct = new AdminDesyncScoreTransaction();
		xAct.queue();
		Close();
	}

	/// <summary>
	/// Unlike the other showcase tests, this one turns off the grid and quick charge, and starts an
	/// event combat with the player's preferred troops and leaders instead of an empty list.
	/// </summary>
	public void TestEndUser()
	{
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.CombatManager.ShowGrid = false;
		ServiceLocator.CombatManager.QuickCharge = false;
		ServiceLocator.PvpManager.StartCombat("e_combat_event_08_01", ServiceLocator.PvpManager.PreferredTroops, ServiceLocator.PvpManager.PreferredLeaders);
	}

	/// <summary>
	/// TestCombatScript turns quick charge on, and clearing it only after StartCombat returns means
	/// this setting overrides that for whatever reads the flag afterwards.
	/// </summary>
	public void TestArbiter()
	{
		TestCombatScript("e_combat_test_arbiter");
		ServiceLocator.CombatManager.QuickCharge = false;
	}

	public void TestShadowknight()
	{
		TestCombatScript("e_combat_test_shadowknight");
		ServiceLocator.CombatManager.QuickCharge = false;
	}

	/// <summary>
	/// Shared showcase starter: it clears the current script id, shows the grid and enables quick
	/// charge, then starts the given combat template with an empty list.
	/// </summary>
	public void TestCombatScript(string etid)
	{
		ServiceLocator.UIHookManager.currentScriptEtID = string.Empty;
		ServiceLocator.CombatManager.ShowGrid = true;
		ServiceLocator.CombatManager.QuickCharge = true;
		ServiceLocator.PvpManager.StartCombat(etid, new List<string>());
	}
}
