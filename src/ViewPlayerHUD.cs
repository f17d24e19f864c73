/*
 * Fills a HUD describing a viewed player: name, trophies, account level with XP progress, power,
 * rank, guild and hero population. The power and rank block is moved to one of two inspector-set Y
 * positions, depending on whether the player has a guild. Two buttons return to the map scene or
 * open the PvP leaderboard.
 */
using UnityEngine;

public class ViewPlayerHUD: MonoBehaviour
{
    /// <summary>
    /// Y positions for the power and rank block without and with a guild; both default to 0.
    /// </summary>
    public int PowerAndRankYNoGuild = 0;
    public int PowerAndRankYWithGuild = 0;

    public UILabel AccountLevel;
    public UIProgressBar AccountXPBar;

    public GameObject OpponentGuildRootGO;
    public UILabel OpponentGuildLabel;
    public GameObject OpponentGuildBannerGO;

    public GameObject OpponentPowerRootGO;

    public UILabel RankLabel;
    public GameObject RankContainerGO;

    public UILabel UserName;
    public UILabel TrophyCountLabel;
    public UILabel PowerLabel;
    public UILabel PopulationLabel;

    public void Setup(Player player, Map map, int rank)
    {
        UserName.text = player.ScreenName;
        TrophyCountLabel.text = player.GetResourceValue("e_resource_pvp_trophy").ToString("N0");

        double accountXP = player.GetResourceValue("e_resource_accountxp");
        int level = ServiceLocator.GrowthCurveManager.GetCurrentAccountLevel((int)accountXP);
        AccountLevel.text = level.ToString("N0");
        int curLevelXp = ServiceLocator.GrowthCurveManager.GetXpRequiredForAccountLevel(level);
        // Progress within the current level is (xp - xp for this level) / (xp for next level - xp
        // for this level). With levels needing 1000 and 1500 XP and 1200 XP held, the bar shows
        // 0.4.
        AccountXPBar.value = (float)((accountXP - curLevelXp) / (ServiceLocator.GrowthCurveManager.GetXpRequiredForAccountLevel(level + 1) - curLevelXp));

        PowerLabel.text = JB.LocWithParams("lb_power", Hash.Create("amount", Util.CalculateTotalPower(player, map).ToString("N0")));
        // A rank of zero or less hides the whole rank container.
        if (rank > 0)
        {
            RankLabel.text = JB.Loc("node_rank") + " " + rank.ToString("N0");
        }
        else
        {
            RankContainerGO.SetActive(false);
        }

        if (player.GuildMembership != null)
        {
            OpponentGuildRootGO.SetActive(true);
            OpponentGuildLabel.text = player.GuildMembership.GuildName;
            // Only the Y coordinate changes; X and Z are kept.
            OpponentPowerRootGO.transform.localPosition = new Vector3(OpponentPowerRootGO.transform.localPosition.x, PowerAndRankYWithGuild, OpponentPowerRootGO.transform.localPosition.z);
            GuildSigil.Render(OpponentGuildBannerGO, player.GuildMembership, 100);
        }
        else
        {
            OpponentGuildRootGO.SetActive(false);
            OpponentPowerRootGO.transform.localPosition = new Vector3(OpponentPowerRootGO.transform.localPosition.x, PowerAndRankYNoGuild, OpponentPowerRootGO.transform.localPosition.z);
        }

        // Hero count over the PopulationMax counter, for example "12/20".
        PopulationLabel.text = player.Heroes.Count.ToString() + "/" + player.GetCounterValue("PopulationMax").ToString();
    }

    public void OnHomeClick()
    {
        // The scene change is queued on the UI manager before MapScene is shown.
        ServiceLocator.UIManager.QueueSceneChange(false);
        ServiceLocator.SceneManager.ShowScene("MapScene", true, true, null);
    }

    public void OnLeaderboardClick()
    {
        PvpLeaderboardPopup pop = ServiceLocator.UIManager.OpenPopupImmediate<PvpLeaderboardPopup>("PVPLeaderboardPopup", true, true);
        pop.Setup();
    }
}
