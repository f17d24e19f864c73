/*
 * Shows the end-of-battle result popup and applies its side effects. Init is called before the
 * popup opens: it records wins, losses, counters and stats, and branches on whether a PvE template
 * id is set. On a win it collects trophies, buffed coins and materials, and extra PvP and PvE loot
 * into Grants, grants them, and spawns one reward item per entry. It also queues a timed reveal in
 * displayPump, which OnOpen starts. Done first offers a pending recording, then sends any chosen
 * taunt, exits combat and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PvpVictoryPopupWithLoot : PopupBehavior
{
	public UILabel VictoryLabel;

	public UILabel LootLabel;

	public UILabel TipLabel;

	public UILabel ExtraRewardLabel;

	public UILabel DoneButtonLabel;

	public UILabel TauntLabel;

	public GameObject RewardsPanel;

	public GameObject DoneButton;

	public GameObject Background;

	public GameObject GodRays;

	public GameObject RewardRoot;

	public UIGrid ScrollPanel;

	public GameObject ScrollRoot;

	public GameObject TauntContainerGO;

	/// <summary>
	/// Ordered list of resource id and amount shown as reward rows, filled only on a win.
	/// </summary>
	protected List<KeyValuePair<string, int>> Grants;

	protected int numStars;

	/// <summary>
	/// Reveal queue for reward rows and the Done button; null after a defeat.
	/// </summary>
	protected PumpQueue displayPump;

	protected PvpBattleResult result;

	/// <summary>
	/// Taunt chosen in the taunt picker; OnDoneClick sends it only when non-empty.
	/// </summary>
	protected string tauntId;

	public void Init(PvpBattleResult result)
	{
		this.result = result;
		ServiceLocator.SoundManager.RemoveBackgroundMusic();
		if (ServiceLocator.PvpManager.AttackerPower >= 1000)
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Brought 1000 or more power into battle!", 7);
		}
		ServiceLocator.SoundManager.EnableAmbience();
		ServiceLocator.SoundManager.LowPass = false;
		// A set template id marks a PvE fight, so the taunt option is hidden and any earlier
		// choice is cleared; PvP fights show it.
		if (!string.IsNullOrEmpty(ServiceLocator.PvpManager.CombatEntityTemplateId))
		{
			tauntId = null;
			TauntContainerGO.SetActive(false);
		}
		else
		{
			TauntContainerGO.SetActive(true);
		}
		if (result.VictoryStars > 0)
		{
			if (!string.IsNullOrEmpty(ServiceLocator.PvpManager.CombatEntityTemplateId))
			{
				JB.EndCombatMilestone(ServiceLocator.PvpManager.CombatEntityTemplateId);
				ServiceLocator.Stats.Count("pve", "win", ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString(), ServiceLocator.PvpManager.CombatEntityTemplateId, ServiceLocator.PvpManager.AreHeroesFullyStaffed.ToString(), ServiceLocator.PvpManager.AreUnitsFullyStaffed.ToString());
			}
			else
			{
				ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.PVP_MATCH, 1.0);
				GameState.Player.incrementCounter("PVPAttackWins");
				// Resets the daily win count when more than 86400 seconds have passed since the
				// stored window start. For example, a window started at 1000 resets for any time
				// after 87400, and that time becomes the new start.
				if (GameState.Player.GetCounterValue("pvp_daily_wins_ts") + 86400.0 < (double)ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0)
				{
					GameState.Player.SetCounterValue("pvp_daily_wins_ts", (double)ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0);
					GameState.Player.SetCounterValue("pvp_daily_wins", 0.0);
				}
				GameState.Player.incrementCounter("pvp_daily_wins");
				ServiceLocator.Stats.Count("pvp", "attack_win", ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString(), result.AttackerTrophyDelta.ToString(), result.TotalCoins.ToString(), result.TotalMaterials.ToString());
				ServiceLocator.Stats.Count("pvp", "attack_win_" + GameState.Player.GuildhallLevel, ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString(), result.AttackerTrophyDelta.ToString(), result.TotalCoins.ToString(), result.TotalMaterials.ToString());
			}
			ServiceLocator.SoundManager.PlayClip("Combat_Victory_Stinger");
		}
		else
		{
			// Random.Range with int bounds excludes the upper bound, so the key ends in 1 through
			// 9.
			TipLabel.text = JB.Loc(string.Format("defeat_tip_{0}", UnityEngine.Random.Range(1, 10)));
			if (!string.IsNullOrEmpty(ServiceLocator.PvpManager.CombatEntityTemplateId))
			{
				ServiceLocator.Stats.Count("pve", "loss", ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString(), ServiceLocator.PvpManager.CombatEntityTemplateId, ServiceLocator.PvpManager.AreHeroesFullyStaffed.ToString(), ServiceLocator.PvpManager.AreUnitsFullyStaffed.ToString());
			}
			else
			{
				ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.PVP_MATCH, 1.0);
				GameState.Player.incrementCounter("PVPAttackLoss");
				ServiceLocator.Stats.Count("pvp", "attack_loss", ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString());
				ServiceLocator.Stats.Count("pvp", "attack_loss_" + GameState.Player.GuildhallLevel, ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString());
			}
			ServiceLocator.SoundManager.PlayClip("UI_CombatDefeat");
			// The defeat path returns before any reward list or reveal queue is built, so
			// displayPump stays null and OnOpen stops the recording at once.
			ServiceLocator.UIManager.OnPopupReady(this);
			if (string.IsNullOrEmpty(ServiceLocator.PvpManager.CombatEntityTemplateId))
			{
				ServiceLocator.PvpManager.LeaderboardDirty = true;
			}
			return;
		}
		Grants = new List<KeyValuePair<string, int>>();
		if (result.AttackerTrophyDelta != 0)
		{
			Grants.Add(new KeyValuePair<string, int>("e_resource_pvp_trophy", result.AttackerTrophyDelta));
		}
		if (result.TotalCoins != 0)
		{
			// The buffed total is shown, but only the extra above the base amount is granted here.
			// For example, 100 coins buffed to 120 grants 20 and lists 120. If the buff gives less
			// than the base, nothing is granted and the lower value is listed.
			int num2 = (int)ServiceLocator.BuffManager.BuffPvpRewardValue("e_resource_coin", result.TotalCoins);
			int num3 = num2 - result.TotalCoins;
			if (num3 > 0)
			{
				GameState.Player.GrantResource("e_resource_coin", num3);
			}
			Grants.Add(new KeyValuePair<string, int>("e_resource_coin", num2));
		}
		if (result.TotalMaterials != 0)
		{
			int num4 = (int)ServiceLocator.BuffManager.BuffPvpRewardValue("e_resource_upgradematerials", result.TotalMaterials);
			int num5 = num4 - result.TotalMaterials;
			if (num5 > 0)
			{
				GameState.Player.GrantResource("e_resource_upgradematerials", num5);
			}
			Grants.Add(new KeyValuePair<string, int>("e_resource_upgradematerials", num4));
		}
		// Extra PvP loot is listed first. PvE loot follows in three passes, coins, then materials,
		// then everything else, which fixes the row order.
		if (result.VictoryStars > 0)
		{
			using (Dictionary<string, int>.Enumerator enumerator = ServiceLocator.PvpManager.ExtraPVPLoot.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Grants.Add(new KeyValuePair<string, int>(enumerator.Current.Key, enumerator.Current.Value));
					GameState.Player.GrantResource(enumerator.Current.Key, enumerator.Current.Value);
					ServiceLocator.EventManager.Track(enumerator.Current.Key, enumerator.Current.Value, "PVP");
				}
			}
			using (Dictionary<string, int>.Enumerator enumerator2 = ServiceLocator.PvpManager.ExtraPVELoot.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					if (enumerator2.Current.Key == "e_resource_coin")
					{
						Grants.Add(new KeyValuePair<string, int>(enumerator2.Current.Key, enumerator2.Current.Value));
						GameState.Player.GrantResource(enumerator2.Current.Key, enumerator2.Current.Value);
						ServiceLocator.EventManager.Track(enumerator2.Current.Key, enumerator2.Current.Value, "PVE");
					}
				}
			}
			using (Dictionary<string, int>.Enumerator enumerator3 = ServiceLocator.PvpManager.ExtraPVELoot.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					if (enumerator3.Current.Key == "e_resource_upgradematerials")
					{
						Grants.Add(new KeyValuePair<string, int>(enumerator3.Current.Key, enumerator3.Current.Value));
						GameState.Player.GrantResource(enumerator3.Current.Key, enumerator3.Current.Value);
						ServiceLocator.EventManager.Track(enumerator3.Current.Key, enumerator3.Current.Value, "PVE");
					}
				}
			}
			using (Dictionary<string, int>.Enumerator enumerator4 = ServiceLocator.PvpManager.ExtraPVELoot.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					if (enumerator4.Current.Key != "e_resource_upgradematerials" && enumerator4.Current.Key != "e_resource_coin")
					{
						Grants.Add(new KeyValuePair<string, int>(enumerator4.Current.Key, enumerator4.Current.Value));
						GameState.Player.GrantResource(enumerator4.Current.Key, enumerator4.Current.Value);
						ServiceLocator.EventManager.Track(enumerator4.Current.Key, enumerator4.Current.Value, "PVE");
					}
				}
			}
		}
		// Both loot dictionaries are replaced after granting, so the next battle starts with no
		// extra loot and nothing is granted twice.
		ServiceLocator.PvpManager.ExtraPVPLoot = new Dictionary<string, int>();
		ServiceLocator.PvpManager.ExtraPVELoot = new Dictionary<string, int>();
		if (string.IsNullOrEmpty(ServiceLocator.PvpManager.CombatEntityTemplateId))
		{
			ServiceLocator.PvpManager.LeaderboardDirty = true;
		}
		List<PvpRewardItem> list = new List<PvpRewardItem>();
		using (List<KeyValuePair<string, int>>.Enumerator enumerator5 = Grants.GetEnumerator())
		{
			while (enumerator5.MoveNext())
			{
				KeyValuePair<string, int> current = enumerator5.Current;
				// Each row is parented to the grid and linked to the scroll view so dragging a row
				// scrolls the list. Scale and position are reset after parenting.
				GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("PvpRewardItem");
				PvpRewardItem component = gameObject.GetComponent<PvpRewardItem>();
				ScrollPanel.AddChild(gameObject.transform);
				gameObject.GetComponent<UIDragScrollView>().scrollView = ScrollRoot.GetComponent<UIScrollView>();
				gameObject.transform.localScale = Vector3.one;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.name = "Reward-" + current.Key;
				component.Setup(this, current.Value, current.Key);
				list.Add(component);
			}
		}
		TauntLabel.text = JB.LocWithParams("taunt_select_title", Hash.Create("screenName", ServiceLocator.PvpManager.OpponentPlayer.ScreenName));
		DoneButtonLabel.text = JB.Loc("button_label_done");
		// Timeline: an initial 0.25 delay, then a 0.4 pause before each row fades in. After that
		// comes a 0.2 pause, the recording stops, the Done button appears, and a 0.65 pause ends
		// it. Three rows use 1.2 of pauses before the final steps.
		displayPump = new PumpQueue();
		displayPump.Delay = 0.25f;
		foreach (PvpRewardItem item in list)
		{
			displayPump.AddPause(0.4f);
			displayPump.AddCallback(item.FadeIn);
		}
		displayPump.AddPause(0.2f);
		displayPump.AddCallback(StopRecording);
		displayPump.AddShow(DoneButton);
		displayPump.AddPause(0.65f);
		// Opening is reported only after the queue is complete, so OnOpen sees a filled
		// displayPump.
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void RenderReward(string resourceEntityId, int amount)
	{
	}

	public void StopRecording()
	{
		ServiceLocator.RecordingManager.StopRecording();
	}

	/// <summary>
	/// Returns true when a save-or-delete prompt was opened instead of finishing. Its buttons call
	/// OnVideoCancelled or OnVideoShared by method name.
	/// </summary>
	public bool ShareVideoIfAppropriate()
	{
		if (ServiceLocator.RecordingManager.HasPendingRecordingAvailable)
		{
			OneButtonPopup oneButtonPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true);
			oneButtonPopup.Setup2Buttons(JB.Loc("record_complete_title"), JB.Loc("record_complete_body"), "delete", "save", this, "OnVideoCancelled", "OnVideoShared");
			return true;
		}
		return false;
	}

	/// <summary>
	/// Discards the pending video, then calls OnDoneClick again, which checks once more for a
	/// pending recording before closing.
	/// </summary>
	public void OnVideoCancelled()
	{
		ServiceLocator.RecordingManager.FlushPendingVideo();
		OnDoneClick();
	}

	/// <summary>
	/// Prompts sharing, then finishes through OnDoneClick just as the cancel path does.
	/// </summary>
	public void OnVideoShared()
	{
		ServiceLocator.RecordingManager.PromptShare();
		OnDoneClick();
	}

	/// <summary>
	/// A victory plays the reveal, whose last steps stop the recording. A defeat has no queue, so
	/// the recording stops here.
	/// </summary>
	public override void OnOpen()
	{
		if (displayPump != null)
		{
			displayPump.Start();
		}
		else
		{
			StopRecording();
		}
	}

	/// <summary>
	/// While a recording is pending, this returns without exiting combat. Exiting happens on a
	/// later call from the video prompt.
	/// </summary>
	public void OnDoneClick()
	{
		if (!ShareVideoIfAppropriate())
		{
			if (!string.IsNullOrEmpty(tauntId) && !string.IsNullOrEmpty(tauntId))
			{
				ServiceLocator.PvpManager.SendTaunt(tauntId, ServiceLocator.PvpManager.OpponentId);
			}
			ServiceLocator.PvpManager.ExitCombat();
			if (GodRays != null)
			{
				GodRays.SetActive(false);
			}
			// The fade tween is set before Close so the closing animation uses it.
			base.TweenStyle = OpenTween.FadeIn;
			Close();
		}
	}

	/// <summary>
	/// The picker reports back through OnTauntSelected, which also closes the picker.
	/// </summary>
	public void OnTauntClick()
	{
		TauntPopup tauntPopup = ServiceLocator.UIManager.OpenPopupImmediate<TauntPopup>("TauntPopup", true);
		tauntPopup.Setup(OnTauntSelected);
	}

	/// <summary>
	/// An empty or null id clears the stored taunt and shows the no-taunt text, so nothing is sent
	/// on Done.
	/// </summary>
	public void OnTauntSelected(string tauntId)
	{
		this.tauntId = tauntId;
		if (!string.IsNullOrEmpty(tauntId))
		{
			TauntLabel.text = JB.Loc("taunt_sending_message") + "\n" + '"' + JB.Loc(tauntId) + '"';
		}
		else
		{
			TauntLabel.text = JB.Loc("no_taunt");
		}
		ServiceLocator.UIManager.CloseCurrentPopup();
	}

	public void CleanUp()
	{
	}

	/// <summary>
	/// Escape does nothing, so this popup can only be left through the Done flow.
	/// </summary>
	public override void HandleEscapeIntent()
	{
	}

	public void ShowDoneButton()
	{
		DoneButton.SetActive(true);
	}

	/// <summary>
	/// Taps outside the popup are ignored until the Done button is visible, so the reveal cannot be
	/// skipped by closing early.
	/// </summary>
	public override void OnInterceptorClick()
	{
		if (DoneButton != null && DoneButton.activeSelf)
		{
			base.OnInterceptorClick();
		}
	}
}
