// Tracks the current combat ability combo in the battle UI.
public class CombatAbilityComboTracker
{
	// The maximum combo the user will see on their screen is 6X
	public const int MAX_COMBO = 6;

	// A display counter tracks the display of the X to be played on the screen
	protected static int displayCounter = 0;
	// The comboCounter tracks the number of consecutive abilities fired.
	protected static int comboCounter = 0;
	/// <summary>
	/// These times are in combat updates from the combat manager, not seconds.
	/// </summary>
	protected static float lastAbilityTime = 0f;
	protected static float lastDisplayAbilityTime = 0f;
	protected static CombatAbilityButton lastButton;

	// Reset the display counter and the combo counter
	public static void Reset()
	{
		comboCounter = 0;
		displayCounter = 0;
	}

	// This method will update the user interface with the correct multiplier icon for 2X, 3X 4X, 5X, or 6X
	// and adding the correct effect to the screen.
	// However instead of running off the system time, the game sync's all events off of the elapsed updates
	// in this case captured from the combat manager.
	public static void OnAbilityClicked(CombatAbilityButton button)
	{
		// Only the most recently clicked button shows a combo at any time.
		if(lastButton != null)
		{
			lastButton.HideCombo();
		}

        float timeSinceLastAbility = ServiceLocator.CombatManager.ElapsedUpdates - lastDisplayAbilityTime;
		lastButton = button;
        // The chain restarts when the gap exceeds ComboChainTime updates or after the counter
        // reached 6 and reset to 0.
        if (displayCounter == 0 || timeSinceLastAbility > (MasterTuningComponent.Instance.ComboChainTime))
        {
			displayCounter = 1;
        }
        else
        {
			displayCounter += 1;

			// The clip name ends in the step number, from 02 up to 06.
			ServiceLocator.SoundManager.PlayClip("GM_ability_use_multiplier_01_0" + displayCounter);
			button.DisplayCombo(displayCounter);

			if(displayCounter == MAX_COMBO)
            {
				displayCounter = 0;
			}
		}
		lastDisplayAbilityTime = ServiceLocator.CombatManager.ElapsedUpdates;
	}

	/// <summary>
	/// Counted separately from clicks because it changes the damage modifier; in replays, with no
	/// clicks, it also drives the combo display.
	/// </summary>
	public static void OnAbilityFired(CombatAbilityButton button)
	{
        float timeSinceLastAbility = ServiceLocator.CombatManager.ElapsedUpdates - lastAbilityTime;
		
		if(comboCounter == 0 || timeSinceLastAbility > MasterTuningComponent.Instance.ComboChainTime)
		{
			comboCounter = 1;
		}
		else
		{
			comboCounter += 1;
            button.ShowCombo(comboCounter);
			
			if(ServiceLocator.PvpManager.IsReplay)
			{
				ServiceLocator.SoundManager.PlayClip("GM_ability_use_multiplier_01_0" + comboCounter);
				button.DisplayCombo(comboCounter);
			}
		
			// After a 6X combo the next fired ability starts a fresh chain at 1.
			if(comboCounter == MAX_COMBO)
			{
				comboCounter = 0;
			}
		}
		lastAbilityTime = ServiceLocator.CombatManager.ElapsedUpdates;
	}
}
