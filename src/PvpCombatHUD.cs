using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD during a fight: the battle timer, one ability button per commanding hero, the stars
/// earned, and the end-battle (retreat) button. It slides in before the fight and out after it;
/// running out of time or retreating ends the fight.
/// </summary>
public class PvpCombatHUD : MonoBehaviour
{
	public GameObject HeaderRoot;

	public GameObject FooterRoot;

	public UILabel Timer;

	public UIGrid AbilityGrid;

	public GameObject AbilityRoot;

	public UIButton EndBattleButton;

	public GameObject[] Stars;

	public UILabel StarLabel;

	/// <summary>
	/// The ability button of each commanding hero, by entity id.
	/// </summary>
	public Dictionary<string, CombatAbilityButton> ActiveAbilities = new Dictionary<string, CombatAbilityButton>();

	/// <summary>
	/// The open retreat confirmation, closed when the fight finishes.
	/// </summary>
	[System.NonSerialized]
	public OneButtonPopup RetreatPopup;

	protected TimerDisplay timerDisplay;

	protected int starsShown;

	protected PumpQueue actionPump;

	public void Init()
	{
		starsShown = 0;
		if (Stars != null)
		{
			foreach (GameObject star in Stars)
			{
				star.SetActive(false);
			}
		}
		StarLabel.text = string.Empty;

		timerDisplay = Timer.GetComponent<TimerDisplay>();
		if (timerDisplay == null)
		{
			timerDisplay = Timer.gameObject.AddComponent<TimerDisplay>();
		}
		timerDisplay.Init(MasterTuningComponent.Instance.PVPBattleTime);
		timerDisplay.OnCompleteCallback = OnTimeUp;

		BuildAbilities();
		AbilityRoot.SetActive(false);

		SyncFTUEHud();
	}

	protected void BuildAbilities()
	{
		AbilityGrid.gameObject.DestroyAllChildrenRIGHTNOW();
		ActiveAbilities = new Dictionary<string, CombatAbilityButton>();

		CombatTeam offense = ServiceLocator.CombatManager.Offense;
		foreach (string heroId in offense.GetAbilityHeroIds())
		{
			CombatEntryComponent entry;
			if (!offense.Entries.TryGetValue(heroId, out entry))
			{
				continue;
			}
			GameObject button = ServiceLocator.ResourceCache.FetchPrefabFromDisk("CombatAbilityButton");
			AbilityGrid.gameObject.AddChild(button);
			button.transform.localScale = Vector3.one;
			CombatAbilityButton ability = button.GetComponent<CombatAbilityButton>();
			ability.Init(entry);
			ActiveAbilities[heroId] = ability;
		}
		AbilityGrid.Reposition();
	}

	/// <summary>
	/// The retreat button (where the fight allows quitting) is only offered once the tutorials are
	/// done.
	/// </summary>
	public void SyncFTUEHud()
	{
		bool tutorialDone = GameState.Player != null && GameState.Player.HasCompletedFTUE;
		bool canQuit = ServiceLocator.PvpManager.IsPvp;
		if (!canQuit)
		{
			GameObject combat = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId);
			CombatComponent combatComponent = combat != null ? combat.GetComponent<CombatComponent>() : null;
			canQuit = combatComponent != null && combatComponent.CanQuit;
		}
		EndBattleButton.gameObject.SetActive(tutorialDone && canQuit && !ServiceLocator.PvpManager.IsReplay);
	}

	public void ShowAbilities()
	{
		if (!AbilityRoot.activeSelf)
		{
			AbilityRoot.SetActive(true);
			TweenUtil.FadeIn(AbilityRoot, 0.25f);
		}
	}

	/// <summary>
	/// Lights the next star with the reason it was earned (a localisation key).
	/// </summary>
	public void ShowStar(string reasonKey)
	{
		if (Stars != null && starsShown < Stars.Length)
		{
			GameObject star = Stars[starsShown];
			star.SetActive(true);
			TweenUtil.Pulse(star, 1.4f, 0.3f);
		}
		starsShown++;
		StarLabel.text = JB.Loc(reasonKey);
		ServiceLocator.UIManager.ShowFlyupText(JB.Loc(reasonKey), FlyupTextBehavior.GOLD, "FlyupText");
	}

	/* Timer */

	public void StartTimer()
	{
		timerDisplay.StartTimer();
	}

	public void PauseTimer()
	{
		if (timerDisplay != null)
		{
			timerDisplay.StopTimer();
		}
	}

	public void ResumeTimer()
	{
		if (timerDisplay != null && timerDisplay.timeRemaining > 0d)
		{
			timerDisplay.StartTimer();
		}
	}

	public void StopTimer()
	{
		if (timerDisplay != null)
		{
			timerDisplay.StopTimer();
		}
	}

	/// <summary>
	/// Time is up: the fight ends as it stands.
	/// </summary>
	protected void OnTimeUp()
	{
		GameLog.SessionLog("Combat time up");
		ServiceLocator.CombatManager.Finish();
	}

	/// <summary>
	/// The player retreats: the round records the forfeit and the fight finishes.
	/// </summary>
	public void OnQuitConfirmClick()
	{
		RetreatPopup = null;
		EndBattleButton.gameObject.SetActive(false);
		ServiceLocator.CombatManager.CurrentRound.Forfeit();
		ServiceLocator.CombatManager.Finish();
	}

	/* Transitions */

	/// <summary>
	/// Slides the header down and the footer up into place, then runs callback.
	/// </summary>
	public void TransitionIn(TimeoutHandler callback)
	{
		float duration = 0.5f;
		float moveAmt = 200f;

		Vector3 headerPos = HeaderRoot.transform.localPosition;
		Vector3 footerPos = FooterRoot.transform.localPosition;
		HeaderRoot.transform.localPosition = headerPos + new Vector3(0f, moveAmt, 0f);
		FooterRoot.transform.localPosition = footerPos + new Vector3(0f, -moveAmt, 0f);
		HeaderRoot.SetActive(true);
		FooterRoot.SetActive(true);

		actionPump = new PumpQueue();
		actionPump.Interval = 0;
		actionPump.OnCompleteCallback = callback;
		actionPump.AddMove(HeaderRoot, headerPos, duration);
		actionPump.AddMove(FooterRoot, footerPos, duration);
		actionPump.AddPause(duration);
		actionPump.Start();
	}

	/// <summary>
	/// Slides the header up and the footer down out of view and hides them.
	/// </summary>
	public void TransitionOut()
	{
		float duration = 0.5f;
		float moveAmt = 200f;

		actionPump = new PumpQueue();
		actionPump.Interval = 0;
		actionPump.AddSlideOut(HeaderRoot, FooterRoot, moveAmt, duration);
		actionPump.Start();
	}
}
