/*
 * Draws one row of a hero selection list, bound to one owned hero by entity id. Init's steps run
 * in a fixed order: the id and max-level flag are stored first because setHeroChiclet and
 * setHeroData read them. Enabled and selected state then drive the overlays, and RefreshBanner
 * reads the enabled flag that was just set. A click reaches the stored callback only when the row
 * is enabled and the tutorial spotlight allows it. Selection changes only through SetSelected or
 * ToggleSelected.
 */
using System;
using UnityEngine;

/// <summary>
/// The callback receives the clicked row, so one handler can serve every row in a list.
/// </summary>
public delegate void SelectedCallback(HeroSelectItem item);

public class HeroSelectItem : MonoBehaviour
{
    public HeroChiclet HeroChiclet;
    public GameObject HeroChicletRootGO;
    public UILabel CharacterName;
    public UILabel LevelLabel;
    public GameObject AlphaOverlay;
    public GameObject SelectedOverlay;
    public UISprite AttributeSprite;
    public UISprite[] LabelSprites;
    public UIParticleSystem HealEffect;
    public UIButton Button;
    public UILabel ButtonLabel;
    public int Index;
    protected SelectedCallback onClick;
    public string heroEntityId { get; protected set; }
    /// <summary>
    /// This property hides Behaviour.enabled. It records only whether the row is eligible and does
    /// not switch the component on or off.
    /// </summary>
    public bool enabled { get; protected set; }
    public bool selected { get; protected set; }
    public bool AtMaxLevel { get; set; }

    public void Init(string entityId, bool isEnabled, bool isSelected, SelectedCallback onClick, bool atMaxLevel)
    {
        heroEntityId = entityId;
        AtMaxLevel = atMaxLevel;
        this.onClick = onClick;
        setHeroChiclet();
        setHeroData();
        SetEnabled(isEnabled);
        SetSelected(isSelected);
        RefreshBanner();
    }

    /// <summary>
    /// Disabled rows carry an "ineligible" banner, and enabled rows have theirs cleared. This must
    /// run after SetEnabled to match the current state.
    /// </summary>
    public void RefreshBanner()
    {
        if (enabled)
        {
            HeroChiclet.SetBanner(null);
        }
        else
        {
            HeroChiclet.SetBanner(JB.Loc("status_ineligible"), false, true);
        }
    }

    public void ShowLevelUpButton()
    {
        Button.gameObject.SetActive(true);
        ButtonLabel.text = JB.Loc("button_label_levelup");
    }

    public bool InteractionAllowedByFTUE
    {
        get
        {
            // Interaction is allowed when there is no hook manager, nothing is spotlighted, this
            // row itself is spotlighted, or the running script can be cancelled.
            return ServiceLocator.UIHookManager == null || ServiceLocator.UIHookManager.SpotlightedUI == null ||
                   ServiceLocator.UIHookManager.SpotlightedUI == this.gameObject ||
                   ServiceLocator.UIHookManager.CurrentScriptCanBeCancelled;
        }
    }

    public void OnClick()
    {
        if (enabled && InteractionAllowedByFTUE)
        {
            // The hook manager is handed this object before the callback runs, so its chain
            // handling happens first.
            ServiceLocator.UIHookManager.BreakChainIfNecessary(gameObject);
            onClick(this);
        }
    }

    /// <summary>
    /// Rereads the label from the player's current hero record, for use after the hero's level has
    /// changed.
    /// </summary>
    public void RefereshLevel()
    {
        EntityPersistentData data = GameState.Player.Heroes[heroEntityId];
        LevelLabel.text = data.GetLevelLabel();
    }

    public void SetEnabled(bool enabled)
    {
        this.enabled = enabled;
        // The alpha overlay is the inverse of enabled, so disabled rows appear dimmed.
        AlphaOverlay.SetActive(!enabled);
    }

    public void SetSelected(bool selected)
    {
        this.selected = selected;
        SelectedOverlay.SetActive(selected);
    }

    public void ToggleSelected()
    {
        SetSelected(!selected);
    }

    protected void setHeroChiclet()
    {
        // Instantiates a fresh chiclet under the root and replaces whatever the HeroChiclet field
        // held. LabelMode and AtMaxLevel are set before Init so Init sees them.
        GameObject heroChiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");

        HeroChicletRootGO.AddChild(heroChiclet);
        heroChiclet.transform.localScale = Vector3.one;
        heroChiclet.transform.localPosition = Vector3.zero;

        HeroChiclet = heroChiclet.GetComponent<HeroChiclet>();
        HeroChiclet.LabelMode = HeroLabelMode.LevelOnly;
        HeroChiclet.AtMaxLevel = AtMaxLevel;
        HeroChiclet.Init(GameState.Player.Heroes[heroEntityId], true, false, true);
    }

    public void SetAtMaxLevel(bool maxLevel)
    {
        AtMaxLevel = maxLevel;
        HeroChiclet.AtMaxLevel = maxLevel;
        // Clears the banner whatever the enabled state, so a disabled row loses its ineligible
        // banner until RefreshBanner runs again.
        HeroChiclet.SetBanner(null);
    }

    protected void setHeroData()
    {
        EntityPersistentData data = GameState.Player.Heroes[heroEntityId];
        StatisticsComponent statsConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId).GetComponent<StatisticsComponent>();

        // If the template has no StatisticsComponent, the attribute icon, name and level labels
        // all keep their previous content.
        if (statsConfig == null)
        {
            return;
        }

        AttributeSprite.spriteName = ServiceLocator.HeroManager.MapAttributeToIcon(statsConfig.PrimaryAttribute);
        CharacterName.text = data.GetNameLabel();
        LevelLabel.text = data.GetLevelLabel();
    }
}
