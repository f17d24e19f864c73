using UnityEngine;

/// <summary>
/// The entry screen of a mission fight (a combat template with ShowEntryScreen): the mission's
/// title and food cost. Its Fight button starts the fight; the screen then slides away and hands
/// over to the combat HUD.
/// </summary>
public class PveViewOpponentHUD : MonoBehaviour
{
	public GameObject HeaderRoot;

	public GameObject FooterRoot;

	public UILabel TitleLabel;

	public UILabel MyName;

	public UILabel FoodCostLabel;

	public UILabel FightButtonLabel;

	protected PumpQueue actionPump;

	public void Init()
	{
		GameObject combat = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId);
		CombatComponent combatComponent = combat.GetComponent<CombatComponent>();

		TitleLabel.text = string.IsNullOrEmpty(combatComponent.Title) ? string.Empty : JB.Loc(combatComponent.Title);
		MyName.text = GameState.CombatPlayer.ScreenName;
		FoodCostLabel.text = combatComponent.FoodRequired.ToString("N0");
		FightButtonLabel.text = JB.Loc("button_label_fight");

		ServiceLocator.SoundManager.DisableAmbience();
		ServiceLocator.SoundManager.AddBackgroundMusic("CombatSelectTheme");
	}

	/// <summary>
	/// The Fight button: the scene leaves the intro of a fight with an entry screen to this HUD.
	/// </summary>
	public void OnFightClick()
	{
		PvpMapScene scene = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
		scene.Intro();
	}

	/// <summary>
	/// Slides the header up and the footer down by 200 units over 0.5 s, hides them, then waits a
	/// further 1 s before invoking callback.
	/// </summary>
	public void TransitionOut(TimeoutHandler callback)
	{
		float duration = 0.5f;
		float moveAmt = 200f;

		actionPump = new PumpQueue();
		actionPump.Interval = 0;
		actionPump.OnCompleteCallback = callback;
		actionPump.AddSlideOut(HeaderRoot, FooterRoot, moveAmt, duration);
		actionPump.AddPause(duration * 2);
		actionPump.Start();
	}
}
