/*
 * Drives one combat ability button: a health bar, an energy bar, the icon, status text and combo
 * effects for one combat entry. Init must run first; it records the max HP, the enabled border
 * color and the entry's first combat action, then shows the starting energy. UpdateAbility and
 * SyncImmediate then refresh the bars and decide clickability, which needs full energy and no
 * blocking status. A click queues the ability on the entry and reports it to
 * CombatAbilityComboTracker, which calls back into DisplayCombo. The combo tweens chain through
 * finish callbacks into FadeCombo, PlayComboEffect and HideCombo.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatAbilityButton : MonoBehaviour
{
	public GameObject BackgroundRoot;
	public GameObject IconRoot;
	public GameObject Border;
    public GameObject GuildBanner;
    public UIProgressBar AbilityProgressBar;
    public UIProgressBar HealthProgressBar;
    public GameObject ReadyEffect;
	public UIParticleSystem ClickEffect;
	public UILabel StatusLabel;
	public GameObject DeadOverlay;
	public GameObject ChannelEffect;

    /// Combo
    public UIParticleSystem ComboEffect;
    public UIParticleSystem AddEnergyEffect;
    public TweenColor AddEnergyTweenColor;
    public GameObject ComboRoot;
    public GameObject[]	 ComboDecos;

	/// <summary>
	/// Mirrors the button's current enabled look; SetEnabled returns early when asked for the state
	/// already stored here.
	/// </summary>
	[System.NonSerialized]
	public bool IsEnabled;

	[System.NonSerialized]
	public CombatEntryComponent Entry;

	protected float maxHP;
	protected Color enabledColor;
	/// <summary>
	/// Default disabled border color; Init swaps in a different one for transient heroes.
	/// </summary>
	protected Color disabledColor = new Color(82f / 255f, 149f / 255f, 154f / 255f);
	protected GameObject statusLabelGO;
	protected bool hasChanneling;
	/// <summary>
	/// Set while a blocking status is active; UpdateAbility will not enable the button while it is
	/// true.
	/// </summary>
	protected bool isBlocked;
	protected CombatActionComponent actionComp;
	
	public void Init(CombatEntryComponent entry)
	{
		// Starting as enabled lets the later SetEnabled(false) calls pass its early-return guard
		// and apply the disabled look.
		IsEnabled = true;
		Entry = entry;

		if(ServiceLocator.PvpManager.IsReplay)
		{
			// Replays take no input, so the collider and the button are turned off.
			base.gameObject.GetComponent<BoxCollider>().enabled = false;
			base.gameObject.GetComponent<UIButton>().enabled = false;
		}
		if(GameState.CombatPlayer.TransientHeroes != null && GameState.CombatPlayer.TransientHeroes.ContainsKey(Entry.EntityId))
		{
			disabledColor = new Color(82f / 255f, 154f / 255f, 97f / 255f);
		}
		Dictionary<string, float> stats = Entry.GetStats();
		maxHP = stats["MaxHitPoints"];
		// Captured before any SetEnabled(false) recolors the border, so it holds the prefab's
		// original color.
		enabledColor = Border.GetComponent<UISprite>().color;
		HideCombo();
		statusLabelGO = StatusLabel.gameObject;

		string abilityName = entry.GetCombatTrait();
		GameObject ability = ServiceLocator.EntityTemplates.getEntityTemplateByName(abilityName, false);
		AssetComponent assComp = ability.GetComponent<AssetComponent>();
		IconRoot.DestroyAllChildren();
		isBlocked = false;

		TraitComponent trait = ability.GetComponent<TraitComponent>();
		// Only the trait's first combat action is used, both for channeling and for the Magic
		// check in OnStatusChange.
		GameObject action = ServiceLocator.EntityTemplates.getEntityTemplateByName(trait.CombatActions[0], false);
		actionComp = action.GetComponent<CombatActionComponent>();
		hasChanneling = actionComp.HasChanneling();

        HealthProgressBar.foregroundWidget.color = HealthBar.OFFENSE_COLOR;
        MasterTuningComponent masterTuning = MasterTuningComponent.Instance;
        float maxEnergy = (float)masterTuning.ENERGYMax;
        float startingMod = ServiceLocator.BuffManager.GetStartingEnergyModifier(entry);
        // Starting energy is floored to whole points, e.g. a 0.25 modifier with ENERGYMax 100
        // gives 25, passed on as 0.25 of the bar.
        int startingEnergy = (int)Mathf.Floor(startingMod * maxEnergy);

		// Health is passed as maxHP, so the health bar starts full.
		UpdateAbility(maxHP, startingEnergy / maxEnergy);

        // Sync up the initial values so the bar doesn't animate
        HealthProgressBar.SyncDisplayValue();
        AbilityProgressBar.SyncDisplayValue();

        if (GuildBanner != null)
        {
            // A full Guild is preferred over a GuildMembership when both are set.
            if (GameState.CombatPlayer.Guild != null)
            {
                GuildSigil.Render(GuildBanner, GameState.CombatPlayer.Guild, -1);
            }
            else if (GameState.CombatPlayer.GuildMembership != null)
            {
                GuildSigil.Render(GuildBanner, GameState.CombatPlayer.GuildMembership, -1);
            }
        }

        if (entry.IsHero)
        {
            GameObject iconObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
            iconObj.GetComponent<HeroChiclet>().Init(entry.Team.GetHeroData(entry.EntityId), false, false, true);
            IconRoot.AddChild(iconObj);
            iconObj.GetComponent<HeroChiclet>().UpdateDepth(2);
            iconObj.transform.localPosition = new Vector3(-1f, 1f, 0);
            iconObj.transform.localScale = new Vector3(0.64f, 0.64f, 1f);
            SetEnabled(false);
        }
        else
        {
            // Set the ability's icon to the ability button
            ServiceLocator.ResourceCache.Create(assComp.Icon, IconRoot, delegate(GameObject go)
            {
                IconRoot.AddChild(go);
                go.GetComponent<UIWidget>().depth = 2;
                // Make sure the ability icon is centered and scaled to its default
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                SetEnabled(false);
            }, false);
        }
    }

    // Immediately sync the health and ability bars with the current combat round
    public void SyncImmediate()
    {
        float health = ServiceLocator.CombatManager.round.GetHealth(Entry.EntityId);
        // Energy is a fraction of ENERGYMax capped at 1 and forced to 0 when health is 0; a meter
        // of 150 with ENERGYMax 100 gives 1.
        float ability = health == 0f ? 0f : System.Math.Min(1f, ServiceLocator.CombatManager.round.GetMeter(Entry.EntityId) / (float)MasterTuningComponent.Instance.ENERGYMax);
        UpdateAbility(health, ability);
        HealthProgressBar.SyncDisplayValue();
        AbilityProgressBar.SyncDisplayValue();
    }

	// Play the channel effect to the current ability button
	public void PlayChannelEffect()
    {
		ChannelEffect.SetActive(true);
		AbilityProgressBar.foregroundWidget.color = Color.white;
	}

	// Stop the channel effect to the current ability button
	public void StopChannelEffect()
    {
		ChannelEffect.SetActive(false);
		AbilityProgressBar.foregroundWidget.color = HealthBar.ABILITY_COLOR;
	}

    // Update the Ability and Health bars
    public void UpdateAbility(float health, float ability)
    {
        // Partial values animate slowly at 0.01; empty or full bars use 0.1.
        if (ability > 0f && ability < 1.0f)
        {
            AbilityProgressBar.updateSpeed = 0.01f;
        }
        else
        {
            AbilityProgressBar.updateSpeed = 0.1f;
        }

        if (health > 0 && health < maxHP)
        {
            HealthProgressBar.updateSpeed = 0.01f;
        }
        else
        {
            HealthProgressBar.updateSpeed = 0.1f;
        }
        // Health is shown as a fraction of the max HP stored in Init.
        HealthProgressBar.value = health / maxHP;
        AbilityProgressBar.value = ability;
        // Clickable only with a full bar, no ability pending on the entry and no blocking status.
        bool enable = ability >= 1f && !Entry.HasPendingAbility && !isBlocked;
        SetEnabled(enable);
    }

    /// React to status effects (Stun, Confuse, Prevent Ability Use, Sleep, Silence)
    /// by updating the ability button with a status label and bar color.
    public void OnStatusChange()
    {
        // Checks run in this order and only the first match is shown; IsSilenced blocks only
        // abilities whose first combat action is Magic.
        if (Entry.IsStunned)
        {
            isBlocked = true;
            ShowStatusLabel(JB.Loc("status_stunned"));
            SetEnabled(false);
        }
        else if (Entry.IsConfused)
        {
            isBlocked = true;
            ShowStatusLabel(JB.Loc("status_confused"));
            SetEnabled(false);
        }
        else if (Entry.IsAbilityUsePrevented)
        {
            isBlocked = true;
            ShowStatusLabel(JB.Loc("status_silenced"));
            // Only this case recolors the energy bar.
            AbilityProgressBar.foregroundWidget.color = HealthBar.DEFENSE_COLOR;
            SetEnabled(false);
        }
		else if(Entry.IsSleeping)
		{
			isBlocked = true;
			ShowStatusLabel(JB.Loc("status_sleeping"));
			SetEnabled(false);
		}
        else if (Entry.IsSilenced && actionComp.CombatAttribute == "Magic")
        {
            isBlocked = true;
            ShowStatusLabel(JB.Loc("status_silenced"));
            SetEnabled(false);
        }
        else
        {
            // Clearing the block does not re-enable the button; the next UpdateAbility with a full
            // bar does.
            isBlocked = false;
            AbilityProgressBar.foregroundWidget.color = HealthBar.ABILITY_COLOR;
            HideStatusLabel();
        }
    }

	// Set the Ability Button as selectable to the User
	public void SetEnabled(bool enabled)
    {
		if(enabled == true)
        {
			if(IsEnabled == true)
				return;
			IsEnabled = true;
            base.GetComponent<UIButtonScale>().enabled = true;
			
			// Calls DoColor on every background sprite, the counterpart of the Grayscale calls in
			// Deactivate.
			UISprite[] allsprites = BackgroundRoot.GetComponentsInChildren<UISprite>();
			foreach(UISprite sprite in allsprites)
            {
				sprite.DoColor();
			}
			Border.GetComponent<UISprite>().color = enabledColor;
			Border.GetComponent<TweenColor>().enabled = enabled;
			
			ServiceLocator.SoundManager.PlayClip("GM_ability_ready_for_use_01");
			ReadyEffect.SetActive(true);
		}
        else
        {
			if(IsEnabled == false)
				return;            
			IsEnabled = false;
            base.GetComponent<UIButtonScale>().enabled = false;
			Border.GetComponent<UISprite>().color = disabledColor;
			Border.GetComponent<TweenColor>().enabled = enabled;
			ReadyEffect.SetActive(false);
		}
	}

    // Activate the button and remove the dead overlay
    public void Activate()
    {
        SetEnabled(true);
        base.GetComponent<UIButtonScale>().enabled = true;

        UISprite[] allsprites = BackgroundRoot.GetComponentsInChildren<UISprite>();
        foreach(UISprite sprite in allsprites)
        {
            sprite.DoColor();
        }
        DeadOverlay.SetActive(false);
    }

    // Deactivate the button, gray out its background and show the dead overlay
	public void Deactivate()
    {
        SetEnabled(false);
		base.GetComponent<UIButtonScale>().enabled = false;

		UISprite[] allsprites = BackgroundRoot.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in allsprites)
        {
			sprite.Grayscale();
		}
        DeadOverlay.SetActive(true);
    }

	// An action will happen when the ability button is triggered by the user. 
	// Plays the click effect, tracks combos and queues the ability use.
	public void OnAbilityClick()
    {
		if (!IsEnabled || Entry.HasPendingAbility)
        {
			return;
		}

		// While combat is paused, a click counts only if GetSpotlightClicks on the button returns
		// nonzero.
		if(ServiceLocator.CombatManager.isPaused && base.gameObject.GetComponent<UIButton>().GetSpotlightClicks() == 0)
		{
			return;
		}

		if(ServiceLocator.CombatManager.isActive == false)
		{
			return;
		}

		// Non-channeling abilities empty the bar at once; channeling ones leave the bar as it is.
		if(!hasChanneling)
		{
			AbilityProgressBar.updateSpeed = 0.1f;
			AbilityProgressBar.value = 0f;
		}
		ReadyEffect.SetActive(false);
		ClickEffect.gameObject.SetActive(true);
        ClickEffect.Play();
		ServiceLocator.SoundManager.PlayClip("GM_ability_use_01");
		CombatAbilityComboTracker.OnAbilityClicked(this);
		// Both flags stay set on the entry, keeping UpdateAbility and this method from re-enabling
		// the button until HasPendingAbility is cleared.
		Entry.IsAbilityUseQueued = true;
		Entry.HasPendingAbility = true;
		SetEnabled(false);
	}

    // Update the label with the new status
    public void ShowStatusLabel(string text)
    {
        StatusLabel.text = text;
        if (!statusLabelGO.activeSelf)
        {
            StatusLabel.gameObject.SetActive(true);
        }
    }
    // Hide the status label
    public void HideStatusLabel()
    {
        if (statusLabelGO.activeSelf)
        {
            StatusLabel.gameObject.SetActive(false);
        }
    }

    public void ShowCombo(int step)
    {
        // Stores the combo bonus for this step on the entry; no visuals change here.
        Entry.ComboMod = MasterTuningComponent.Instance.GetComboBonus(step);
    }
    // Display the combo multiplier 2X,3X,4X,5X, or 6X
    public void DisplayCombo(int step)
    {
        MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        // Shake strength grows with the step, e.g. 30 for step 3.
        mapScene.ShakeCamera(10 * step, 0.25f);

        for (int i = 0; i < ComboDecos.Length; ++i)
            ComboDecos[i].SetActive(i == step - 2);

        ComboRoot.SetActive(true);

        TweenScale scale = ComboRoot.GetComponent<TweenScale>();
        scale.ResetToBeginning();
        scale.Play();

        TweenAlpha alpha = ComboRoot.GetComponent<TweenAlpha>();
        // The fade-in lasts as long as the scale tween.
        alpha.duration = scale.duration;
        // A tween left reversed by FadeCombo is turned forward again before replaying.
        if (alpha.direction == AnimationOrTween.Direction.Reverse)
        {
            alpha.Toggle();
        }
        // The fade-in's finish starts FadeCombo; the rotation's finish below starts the particle
        // effect.
        alpha.SetOnFinished(FadeCombo);
        alpha.ResetToBeginning();
        alpha.Play();

        TweenRotation rotation = ComboRoot.GetComponent<TweenRotation>();
        rotation.SetOnFinished(PlayComboEffect);
        rotation.ResetToBeginning();
        rotation.Play();
    }

    // Fade the combo out over the rest of the combo chain time
    public void FadeCombo()
    {
        TweenAlpha alpha = ComboRoot.GetComponent<TweenAlpha>();
        // ComboChainTime divided by 60, minus the fade-in duration and 0.15; e.g. 120 with a 0.5
        // fade-in gives 1.35.
        alpha.duration = ((float)MasterTuningComponent.Instance.ComboChainTime / 60f) - alpha.duration - 0.15f;
        alpha.SetOnFinished(HideCombo);
        alpha.PlayReverse();
    }
    // Play the combo effect
    public void PlayComboEffect()
    {
        ComboEffect.gameObject.SetActive(true);
        ComboEffect.Play();
    }
    // Hide the combo root game object
    public void HideCombo()
    {
        ComboRoot.SetActive(false);
    }

    // Play the add energy effect
    public void PlayAddEnergyEffect()
    {
        // Ignored while the color tween is already running.
        if (!AddEnergyTweenColor.enabled)
        {
            AddEnergyTweenColor.SetOnFinished(delegate() {
                // The callback removes itself first, so the reverse play does not run it again
                // when it finishes.
                AddEnergyTweenColor.onFinished.Clear();
                AddEnergyTweenColor.PlayReverse();
                AddEnergyEffect.gameObject.SetActive(true);
                AddEnergyEffect.Play();

            });
            AddEnergyTweenColor.Play();
        }
    }
}
