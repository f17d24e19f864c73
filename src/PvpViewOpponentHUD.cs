/*
 * Drives the PvP opponent-preview screen shown before a live attack or a replay. Init fills in
 * names, power totals, loot, costs, trophies, guild panels and the recording toggle from
 * PvpManager and the combat player. Outside replays, Init also starts a countdown whose expiry
 * calls StartFight. The back, find-new and fight handlers check and set isTransitioning, so they
 * ignore input once a transition has begun. StartFight can wait for a recording to begin before
 * ReallyStart hands off to combat, using the power totals that Init stored, so Init must run
 * first. TransitionOut slides the header, footer and record panels off-screen through a PumpQueue,
 * then calls back.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvpViewOpponentHUD : MonoBehaviour
{
    public GameObject HeaderRoot;
    public GameObject FooterRoot;
    public GameObject LootRoot;
    public GameObject FindNextRoot;
    public GameObject TimerRoot;
    public UILabel MyName;
    public UILabel OpponentName;
    public UILabel OpponentCoinLabel;
    public UILabel OpponentMaterialLabel;
    public UILabel FoodCostLabel;
    public UILabel TrophyLabel;
    public UILabel FindNewCostLabel;
    public UILabel FindNewButtonLabel;
    public UILabel FightButtonLabel;
    public UILabel TimerHeaderLabel;
    public UILabel TimerLabel;
    public UILabel PowerLabel;
    public UILabel MyGoldLabel;
    public UILabel SelfPowerLabel;
    public UIGrid OffenseStatueGrid;
    public UIGrid DefenseStatueGrid;
    public GameObject MyGuildRootGO;
    public UILabel MyGuildLabel;
    public GameObject MyGuildBannerGO;
    public GameObject MyPowerRootGO;
    public GameObject OpponentGuildRootGO;
    public UILabel OpponentGuildLabel;
    public GameObject OpponentGuildBannerGO;
    public GameObject OpponentPowerRootGO;
    /// <summary>
    /// Local Y positions of the power panels. The WithGuild values move a panel down to make room
    /// for a visible guild row, and the NoGuild values keep it higher. They are set in the
    /// inspector and default to 4 and -33.
    /// </summary>
    public float OpponentPowerPositionYNoGuild = 4f;
    public float OpponentPowerPositionYWithGuild = -33f;
    public float MyPowerPositionYNoGuild = 4f;
    public float MyPowerPositionYWithGuild = -33f;
    /// <summary>
    /// Coin price of skipping to a new opponent. Init reads it from tuning by guildhall level, and
    /// OnFindNewClick compares it against the player's coins.
    /// </summary>
    protected int findNextCost;
    /// <summary>
    /// Power totals captured in Init and reused by ReallyStart for stats and StartCombat.
    /// </summary>
    protected int myPower;
    protected int theirPower;
    /// <summary>
    /// Set by the first back, find-new, fight or transition action; nothing in this class clears it
    /// again.
    /// </summary>
    protected bool isTransitioning;
    protected PumpQueue actionPump;
    /// <summary>
    /// Out-of-resource popup left open by an unaffordable find-new; StartFight closes it so it does
    /// not stay over combat.
    /// </summary>
    protected OutOfResourcePopupBehavior OORPopup;
    public GameObject RecordRootGO;
    public UILabel RecordLabel;
    public UILabel RecordOnLabel;
    public UILabel RecordOffLabel;
    public GameObject RecordYesCheckGO;
    public GameObject RecordNoCheckGO;
    /// <summary>
    /// Whether StartFight begins a recording before combat; the record check handlers toggle it.
    /// </summary>
    protected bool m_ShouldRecord;

    /// <summary>
    /// Call once after the HUD is created and PvpManager holds the opponent. The later handlers
    /// rely on the fields set here and, in live matches, on the TimerDisplay added here.
    /// </summary>
    public void Init()
    {
        GameState.CombatPlayer.Counters["PVPShieldEndDate"] = 0;
            
        MyName.text = GameState.CombatPlayer.ScreenName;
        OpponentName.text = ServiceLocator.PvpManager.OpponentPlayer.ScreenName;

        ServiceLocator.SoundManager.DisableAmbience();
        ServiceLocator.SoundManager.AddBackgroundMusic("CombatSelectTheme");

        // Opponent power is the sum of their defending heroes and their map's defense power. This
        // local hides the field of the same name until it is copied over below.
        int theirPower = ServiceLocator.PvpManager.OpponentPlayer.GetTotalDefendingHeroPower() + ServiceLocator.PvpManager.OpponentMap.GetTotalDefensePower();
        RenderOpponentStatues();
        // Friendly attack statues are rendered only for replays.
        if (ServiceLocator.PvpManager.IsReplay)
        {
            RenderFriendlyStatues();
        }

        int myPower = GetPlayerPower();
        float dif = (float)(myPower - theirPower) / (myPower);

        this.myPower = myPower;
        this.theirPower = theirPower;
        PowerLabel.text = JB.LocWithParams("pvp_power", Hash.Create("power", theirPower.ToString("N0")));
        SelfPowerLabel.text = JB.LocWithParams("pvp_power", Hash.Create("power", myPower.ToString("N0")));

        // Guildhall level defaults to 1 when the counter is missing and sets the coin cost of
        // finding an opponent; garrison level sets the food cost.
        int myGHLvl = (int)GameState.CombatPlayer.GetCounterValue("GuildhallLevel", 1);
        int myGarrisonLvl = (int)GameState.CombatPlayer.GetCounterValue("GarrisonLevel");

        FightButtonLabel.text = JB.Loc("button_label_fight");
        if (!ServiceLocator.PvpManager.IsReplay)
        {
            // Stats counters are recorded only for live matchmaking, never for replays.
            ServiceLocator.Stats.Count("pvp", "find", myPower.ToString(), theirPower.ToString(), ServiceLocator.PvpManager.FindAttempts.ToString(), GameState.CombatPlayer.GuildhallLevel.ToString() );
            ServiceLocator.Stats.Count("pvp", "suggest", Util.GetQuality(myPower, this.theirPower), GameState.CombatPlayer.GuildhallLevel.ToString());

            // Loot shows the defender's coin and material totals after pvp reward buffs, truncated
            // to int.
            OpponentCoinLabel.text = ((int)ServiceLocator.BuffManager.BuffPvpRewardValue("e_resource_coin", ServiceLocator.PvpManager.TotalDefenderCoins)).ToString("N0");
            OpponentMaterialLabel.text = ((int)ServiceLocator.BuffManager.BuffPvpRewardValue("e_resource_upgradematerials", ServiceLocator.PvpManager.TotalDefenderMats)).ToString("N0");
            MyGoldLabel.text = GameState.CombatPlayer.GetResourceValue("e_resource_coin").ToString("N0");
            findNextCost = ServiceLocator.GameTuningManager.GetFindOpponentCost(myGHLvl);
            FindNewCostLabel.text = findNextCost.ToString();
            int findCost = ServiceLocator.GameTuningManager.GetFindOpponentFoodCost(myGarrisonLvl);
            FoodCostLabel.text = findCost.ToString("N0");

            MasterTuningComponent mtt = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning").GetComponent<MasterTuningComponent>();
            string sr = ServiceLocator.PvpManager.TrophiesOnWin.ToString("N0");
            string rd = ServiceLocator.PvpManager.TrophiesOnLose.ToString("N0");
            string withcolor = "W+" + sr + "[FF9494] / L";
                    
            // Example: win 25 and lose 12 give "W+25[FF9494] / L12", where the NGUI color tag
            // tints the loss part. Lose 0 drops the loss part and gives "W+25". The initial value
            // is always replaced by one of these branches.
            if (ServiceLocator.PvpManager.TrophiesOnLose == 0)
            {
                withcolor = "W+" + sr;
            }
            else
            {
                withcolor = "W+" + sr + "[FF9494] / L" + rd;
            }

            TrophyLabel.text = withcolor;

            // start timer
            var td = TimerLabel.gameObject.AddComponent<TimerDisplay>();
            // The countdown runs on the timer label's object, and its completion calls StartFight,
            // so an idle player attacks automatically. Later handlers find it through GetComponent
            // in order to stop it.
            td.Init(MasterTuningComponent.Instance.PVPChooseOpponentTime);
            td.OnCompleteCallback = StartFight;
            td.StartTimer();
        }

        // The combat player's Guild is checked before GuildMembership. Either one shows the guild
        // row and lowers the power panel; otherwise the row is hidden and the panel sits higher.
        if (GameState.CombatPlayer.Guild != null)
        {
            MyGuildRootGO.SetActive(true);
            MyGuildLabel.text = GameState.CombatPlayer.Guild.GuildName;
            MyPowerRootGO.transform.localPosition = new Vector3(MyPowerRootGO.transform.localPosition.x, MyPowerPositionYWithGuild, MyPowerRootGO.transform.localPosition.z);
            GuildSigil.Render(MyGuildBannerGO, GameState.CombatPlayer.Guild);
        }
        else if (GameState.CombatPlayer.GuildMembership != null)
        {
            MyGuildRootGO.SetActive(true);
            MyGuildLabel.text = GameState.CombatPlayer.GuildMembership.GuildName;
            MyPowerRootGO.transform.localPosition = new Vector3(MyPowerRootGO.transform.localPosition.x, MyPowerPositionYWithGuild, MyPowerRootGO.transform.localPosition.z);
            GuildSigil.Render(MyGuildBannerGO, GameState.CombatPlayer.GuildMembership);
        }
        else // This player is not in a guild
        {
            MyGuildRootGO.SetActive(false);
            MyPowerRootGO.transform.localPosition = new Vector3(MyPowerRootGO.transform.localPosition.x, MyPowerPositionYNoGuild, MyPowerRootGO.transform.localPosition.z);
        }

        // For the opponent, only GuildMembership decides whether the guild row is shown.
        if (ServiceLocator.PvpManager.OpponentPlayer.GuildMembership != null)
        {
            OpponentGuildRootGO.SetActive(true);
            OpponentGuildLabel.text = ServiceLocator.PvpManager.OpponentPlayer.GuildMembership.GuildName;
            OpponentPowerRootGO.transform.localPosition = new Vector3(OpponentPowerRootGO.transform.localPosition.x, OpponentPowerPositionYWithGuild, OpponentPowerRootGO.transform.localPosition.z);
            GuildSigil.Render(OpponentGuildBannerGO, ServiceLocator.PvpManager.OpponentPlayer.GuildMembership, 100);
        }
        else
        {
            OpponentGuildRootGO.SetActive(false);
            OpponentPowerRootGO.transform.localPosition = new Vector3(OpponentPowerRootGO.transform.localPosition.x, OpponentPowerPositionYNoGuild, OpponentPowerRootGO.transform.localPosition.z);
        }

        // Recording is offered only for live attacks when the recording manager supports it.
        // Pending video is flushed first, and the toggle starts unchecked, which matches
        // m_ShouldRecord's default of false.
        if (ServiceLocator.RecordingManager.IsRecordingFunctionalityAvailable && !ServiceLocator.PvpManager.IsReplay)
        {
            ServiceLocator.RecordingManager.FlushPendingVideo();

            RecordRootGO.SetActive(true);
            RecordNoCheckGO.SetActive(true);
            RecordYesCheckGO.SetActive(false);
        }
        else if(RecordRootGO != null)
        {
            RecordRootGO.SetActive(false);
        }

        // hide find button in revenge
        if (ServiceLocator.PvpManager.IsRevenge || ServiceLocator.PvpManager.IsReplay)
        {
            // Replays hide the find button as well.
            if(FindNextRoot != null) FindNextRoot.SetActive(false);
        }
        else
        {
            FindNextRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Sums the combat map's "Attacker" buffs by target attribute and adds one statue row per
    /// attribute to the offense grid. For example, two buffs of 5 and 10 on the same attribute make
    /// one row showing 15. Nothing is added when there is no grid or no attacker buffs.
    /// </summary>
    protected void RenderFriendlyStatues()
    {
        if (OffenseStatueGrid == null)
        {
            return;
        }
        var allActiveBuffs = ServiceLocator.BuffManager.GetAllActiveBuffs(GameState.CombatPlayerMap);
        if (allActiveBuffs.ContainsKey("Attacker"))
        {
            Dictionary<string, float> friendlyStatues = new Dictionary<string, float>();
            List<Buff> attackerBuffs = allActiveBuffs["Attacker"];
            foreach(var buff in attackerBuffs)
            {
                string val2 = buff.TargetAttribute;
                if (!friendlyStatues.ContainsKey(val2))
                {
                    friendlyStatues[val2] = 0;
                }
                friendlyStatues[val2] += buff.Amount;
            }
            foreach (var keyVal in friendlyStatues)
            {
                // Each row is parented under the grid and reset to zero position and unit scale;
                // the grid itself is not repositioned here.
                GameObject row = ServiceLocator.ResourceCache.FetchPrefabFromDisk("PVPStatueDisplayItem");
                row.GetComponent<PVPStatueDisplayItem>().Setup(keyVal.Value, keyVal.Key, "icon:StatueIconAttack");
                OffenseStatueGrid.gameObject.AddChild(row);
                row.transform.localPosition = Vector3.zero;
                row.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Mirrors RenderFriendlyStatues, using the opponent map's "Defender" buffs and the defense
    /// icon on the defense grid.
    /// </summary>
    protected void RenderOpponentStatues()
    {
        if (DefenseStatueGrid == null)
        {
            return;
        }
        var allActiveBuffs = ServiceLocator.BuffManager.GetAllActiveBuffs(ServiceLocator.PvpManager.OpponentMap);
        if (allActiveBuffs.ContainsKey("Defender"))
        {
            Dictionary<string, float> oppStatues = new Dictionary<string, float>();
            List<Buff> defenderBuffs = allActiveBuffs["Defender"];
            foreach (var buff in defenderBuffs)
            {
                string val = buff.TargetAttribute;
                if (!oppStatues.ContainsKey(val))
                {
                    oppStatues[val] = 0;
                }
                oppStatues[val] += buff.Amount;
            }
            foreach (var keyVal in oppStatues)
            {
                GameObject row = ServiceLocator.ResourceCache.FetchPrefabFromDisk("PVPStatueDisplayItem");
                row.GetComponent<PVPStatueDisplayItem>().Setup(keyVal.Value, keyVal.Key, "icon:StatueIconDefense");
                DefenseStatueGrid.gameObject.AddChild(row);
                row.transform.localPosition = Vector3.zero;
                row.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Adds up the power of every unit in the attack: AttackUnitData entries when AttackUnits is
    /// set, the guild leader, the troop ids and the leader ids. Each unit's power comes from its
    /// template's StatisticsComponent applied to its persistent data, and is truncated to int
    /// before it is added.
    /// </summary>
    protected int GetPlayerPower()
    {
        int selfpower = 0;
        if(ServiceLocator.PvpManager.AttackUnits != null)
        {
            Dictionary<string,EntityPersistentData> attackers = ServiceLocator.PvpManager.AttackUnitData;
            foreach(var item in attackers)
            {
                EntityPersistentData data = item.Value;
                GameObject temp = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
                var testdict = temp.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(data.Stats);
                selfpower += (int)temp.GetComponent<StatisticsComponent>().GetPower(data);
            }
        }

        // The guild leader is looked up in GameState.Player's transient heroes, not in the combat
        // player. It counts only when its id is non-empty and present there.
        if (!string.IsNullOrEmpty(ServiceLocator.PvpManager.GuildLeader) && GameState.Player.TransientHeroes.ContainsKey(ServiceLocator.PvpManager.GuildLeader))
        {
            EntityPersistentData guildLeaderData = GameState.Player.TransientHeroes[ServiceLocator.PvpManager.GuildLeader];
            GameObject guildLeaderTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(guildLeaderData.EntityTemplateId);
            var testdict = guildLeaderTemplate.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(guildLeaderData.Stats);
            selfpower += (int)guildLeaderTemplate.GetComponent<StatisticsComponent>().GetPower(guildLeaderData);
        }

        // Troop and leader ids are resolved through the combat player's Heroes.
        foreach (string item in ServiceLocator.PvpManager.TroopIds)
        {
            EntityPersistentData data = GameState.CombatPlayer.Heroes[item];
            GameObject temp = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
            var testdict = temp.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(data.Stats);
            selfpower += (int)temp.GetComponent<StatisticsComponent>().GetPower(data);
        }

        foreach (string item in ServiceLocator.PvpManager.LeaderIds)
        {
            EntityPersistentData data = GameState.CombatPlayer.Heroes[item];
            GameObject temp = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
            var testdict = temp.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(data.Stats);
            selfpower += (int)temp.GetComponent<StatisticsComponent>().GetPower(data);
        }
        return selfpower;
    }

    public void OnBackClick()
    {
        // Leaving a live match stops the countdown and queues a matchmaking pass for this opponent
        // before exiting; a replay just exits.
        if (!isTransitioning)
        {
            isTransitioning = true;
            if (!ServiceLocator.PvpManager.IsReplay)
            {
                TimerLabel.GetComponent<TimerDisplay>().StopTimer();
                MatchmakingPassTransaction trans = new MatchmakingPassTransaction(ServiceLocator.PvpManager.OpponentId, ServiceLocator.PvpManager.DefenderPower);
                trans.queue();
            }
            ServiceLocator.PvpManager.ExitCombat();
        }
    }

    /// <summary>
    /// Handler for the checked state: it turns recording off and shows the unchecked mark.
    /// </summary>
    public void OnYesRecordClick()
    {
        ServiceLocator.SoundManager.ButtonClick();
        m_ShouldRecord = false;
        RecordYesCheckGO.SetActive(false);
        RecordNoCheckGO.SetActive(true);
    }

    public void OnNoRecordClick()
    {
        ServiceLocator.SoundManager.ButtonClick();

        // The first time for the "record_prompt_intro" key, this shows an intro popup with this
        // object and "OnNoRecordClick" as its callback, and recording stays off. Later calls turn
        // recording on and show the checked mark.
        if (Util.DoOnce("record_prompt_intro"))
        {
            OneButtonPopup intro = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);

            intro.Setup2Buttons(JB.Loc("record_intro_title"), JB.Loc("record_intro_body"), "cancel", "record", this, null, "OnNoRecordClick");
        }
        else
        {
            m_ShouldRecord = true;
            RecordNoCheckGO.SetActive(false);
            RecordYesCheckGO.SetActive(true);
        }
    }

    public void OnFindNewClick()
    {
        if (!isTransitioning)
        {
            int curResources = (int)GameState.CombatPlayer.GetResourceValue("e_resource_coin");
            // Example: a cost of 500 with 320 coins gives 180, so the out-of-resource popup asks
            // for 180 coins and names OnFindNewClick for the retry.
            int needR = findNextCost - curResources;
            if (needR > 0)
            {
                Dictionary<string,int> ys  = new Dictionary<string, int>();
                ys["e_resource_coin"] = needR;
                OORPopup = ServiceLocator.UIManager.ShowOutOfResource(ys, "pvp", "matchmaking", this, "OnFindNewClick");
            }
            else
            {
                // When the player can afford it: lock input, stop the countdown, record a pass on
                // the current opponent, then ask PvpManager for a new one. No coins are deducted
                // in this method.
                isTransitioning = true;
                TimerLabel.GetComponent<TimerDisplay>().StopTimer();
                MatchmakingPassTransaction trans = new MatchmakingPassTransaction(ServiceLocator.PvpManager.OpponentId, ServiceLocator.PvpManager.DefenderPower);
                trans.queue();
                ServiceLocator.PvpManager.FindNewOpponent();
            }
        }
    }

    public void OnFightClick()
    {
        // The fight button goes through the transition guard; the countdown calls StartFight
        // directly.
        if (!isTransitioning)
        {
            StartFight();
        }
    }

    /// <summary>
    /// Entry point for both the fight button and the countdown expiry. A live match stops the timer
    /// and closes any out-of-resource popup. It then either begins recording with ReallyStart as
    /// the callback and returns, or flushes pending video and continues. Replays go straight to
    /// ReallyStart.
    /// </summary>
    public void StartFight()
    {
        isTransitioning = true;
        ServiceLocator.SoundManager.PlayClip("GM_press_start_combat_button_01");

        if (!ServiceLocator.PvpManager.IsReplay)
        {
            // stop the timer
            TimerLabel.GetComponent<TimerDisplay>().StopTimer();

            if(OORPopup != null) OORPopup.Close();

            if (m_ShouldRecord)
            {
                ServiceLocator.RecordingManager.BeginRecording(ReallyStart);
                return;
            }
            else
            {
                ServiceLocator.RecordingManager.FlushPendingVideo();
            }
        }

        ReallyStart();
    }

    protected void ReallyStart()
    {
        // Replays play the active PvpMapScene's intro. Live attacks log the milestone and attack
        // stats, then start combat with the powers captured in Init and the opponent's name.
        if (ServiceLocator.PvpManager.IsReplay)
        {
            PvpMapScene scen = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
            scen.Intro();
        }
        else
        {
            JB.Milestone("pvp_start");
            ServiceLocator.Stats.Count("pvp", "attack", Util.GetQuality(myPower, this.theirPower), GameState.CombatPlayer.GuildhallLevel.ToString());
            ServiceLocator.PvpManager.StartCombat(myPower, theirPower, ServiceLocator.PvpManager.OpponentPlayer.ScreenName);
        }
    }

    public void OnTestClick()
    {
        // Starts combat with a fixed test combat id, skipping power, timer and recording.
        ServiceLocator.PvpManager.StartCombat("e_combat_test_02");
    }

    /// <summary>
    /// Sets the transition lock, disables the panels' UIWidgets, then queues 0.5 s moves: the
    /// header goes up 200 units and the footer and record panel go down 200. After a 0.5 s pause
    /// the panels are deactivated, and after a further 1 s pause the PumpQueue completes with the
    /// supplied callback.
    /// </summary>
    public void TransitionOut(TimeoutHandler callback)
    {
        isTransitioning = true;
        float duration = 0.5f;
        float moveAmt = 200;

        actionPump = new PumpQueue();
        actionPump.Interval = 0;
        actionPump.OnCompleteCallback = callback;

        HeaderRoot.GetComponent<UIWidget>().enabled = false;
        FooterRoot.GetComponent<UIWidget>().enabled = false;

        if (RecordRootGO != null)
        {
            RecordRootGO.GetComponent<UIWidget>().enabled = false;
        }

        actionPump.AddMove(HeaderRoot, HeaderRoot.transform.localPosition + new Vector3(0, moveAmt, 0), duration);
        actionPump.AddMove(FooterRoot, FooterRoot.transform.localPosition + new Vector3(0, -moveAmt, 0), duration);

        if (RecordRootGO != null)
        {
            actionPump.AddMove(RecordRootGO, RecordRootGO.transform.localPosition + new Vector3(0, -moveAmt, 0), duration);
        }

        actionPump.AddPause(duration);
        actionPump.AddCallback(delegate()
        {
            if (RecordRootGO != null)
            {
                RecordRootGO.SetActive(false);
            }

            HeaderRoot.SetActive(false);
            FooterRoot.SetActive(false);
            }
        );

        actionPump.AddPause(duration * 2);
        actionPump.Start();
    }
}
