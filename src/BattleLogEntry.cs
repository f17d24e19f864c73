/*
 * Fills one row of the PvP battle log from a battle result and handles that row's revenge and
 * replay buttons. Setup must run before either button handler, since both read the stored result,
 * and OnRevenge also closes the popup passed to Setup. Which side's trophy change and which
 * opponent name appear depends on whether the signed-in user started the attack.
 */
using System;
using UnityEngine;

public class BattleLogEntry : MonoBehaviour 
{
	public UILabel VictoryLabel;
	public UILabel TimeLabel;
	public UILabel NameLabel;
	public UILabel DateLabel;
	public UILabel CoinLabel;
	public UILabel MaterialLabel;
	public UILabel PowerLabel;
	public UILabel TrophyLabel;

	public GameObject WasDefendedIcon;
	public GameObject NoDefenseIcon;
	public GameObject ReplayButton;
	public GameObject RevengeButton;

	public GameObject TauntRoot;
	public UILabel TauntLabel;

	protected PvpBattleResult logData;
	private string userName = string.Empty;

	private int trophyDelta;

	private BattleLogPopup parentPopup;

	/// <summary>
	/// True when the signed-in user made the attack in this battle; Setup uses it to pick the
	/// viewer's own trophy delta and the other side's name.
	/// </summary>
	private bool Attacker
	{
		get { return GameState.Authentication.PlatformUserId == logData.AttackerId; }
	}

	public void Setup(BattleLogPopup parent, PvpBattleResult data, bool victory)
	{
		parentPopup = parent;
		logData = data;
		if (CoinLabel != null)
		{
			int gold = logData.TotalCoins;
			// Positive totals are shown negated, so 1500 appears as -1,500 with the culture's
			// group separator; zero and negative values pass through unchanged.
			if (gold > 0)
			{
				gold = -gold;
			}
			CoinLabel.text = gold.ToString("N0");
		}

		if (MaterialLabel != null)
		{
			int materials = logData.TotalMaterials;
			if (materials > 0)
			{
				materials = -materials;
			}
			MaterialLabel.text = materials.ToString("N0");
		}
		PowerLabel.text = JB.LocWithParams("gatehouse_power_label",
				Hash.Create("amount", data.LastPower.ToString("N0")));
		trophyDelta = Attacker ? logData.AttackerTrophyDelta : logData.DefenderTrophyDelta;
		TrophyLabel.text = trophyDelta.ToString();

		userName = Attacker ? logData.DefenderName : logData.AttackerName;
		NameLabel.text = userName;
		// The timestamp is cast to long before it is multiplied by 1000, so the product is
		// computed in 64-bit arithmetic.
		DateLabel.text = Util.FormatChatTime((long)data.BattleTimestamp * 1000);
		
		if (victory || data.HasBeenRevenged)
		{
			RevengeButton.SetActive(false);
		}
		else
		{
			RevengeButton.SetActive(true);
        }

		if (logData.WasDefended)
		{
			WasDefendedIcon.SetActive(true);
		}
		else
		{
			NoDefenseIcon.SetActive(true);
		}

		ReplayButton.SetActive(!String.IsNullOrEmpty(data.ReplayId) && GameConstants.REPLAY_ENABLED);

        if (!string.IsNullOrEmpty(data.TauntId))
        {
            TauntRoot.SetActive(true);
            TauntLabel.text = JB.Loc(data.TauntId);
        }
        else
        {
            TauntRoot.SetActive(false);
        }
    }

	public void OnRevenge()
	{
		ServiceLocator.PvpManager.TryRevengePlayer(logData);
		parentPopup.Close();
	}

	public void OnReplay()
	{
		GetReplayTransaction action = new GetReplayTransaction(logData.ReplayId, logData.AttackerName);
        action.queue();
    }
}
