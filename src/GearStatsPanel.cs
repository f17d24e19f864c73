/*
 * Shows one gear item's icon, stats, stock and equip requirements in a popup, and acts on the item
 * when its button is pressed. Init stores the hero, slot and two callbacks, then calls
 * InitNoContext, which resets the labels, loads the icon, fills up to four stat labels and runs
 * UpdateStockLabeling; SetUpEnchantment runs last. With no hero id the panel has no context and
 * the button is disabled. EquipGear chooses between equipping, a requirement message, the recipe
 * popup, the forge jobs popup or an error. Cleanup runs the success callback only after an equip,
 * and otherwise the sync callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GearStatsPanel : PopupBehavior
{
    public UIButton EquipButton;
    public UILabel EquipLabel;

    public UILabel NameLabel;
    public UILabel StockLabel;
    public UILabel StatLabel1;
    public UILabel StatLabel2;
    public UILabel StatLabel3;
    public UILabel StatLabel4;
    public UILabel RequiresLabel;
    public UILabel RequiresQty;
    public UILabel FlavorLabel;
    public GameObject GearSlot;

    public UIGrid EnchantmentGrid;
    public EnchantmentLevelIcon[] EnchantmentLevelIcons;

    /// <summary>
    /// Cursor to the next empty stat label. SetTargetStatLabel advances it and sets it to null
    /// after StatLabel4, so any further stats are dropped.
    /// </summary>
    protected UILabel targetStatLabel;
    protected string targetEntityTemplateId = null;
    /// <summary>
    /// A null value means no hero context; hasContext and isEquipped depend on this.
    /// </summary>
    protected string targetHeroId = null;

    /// <summary>
    /// Set when EquipGear opens the recipe popup. While it is non-null, EquipGear returns at once,
    /// and Close closes it together with this panel.
    /// </summary>
    protected GearRecipePanel recipePanel;
    protected EventDelegate equipSuccessDel;
    protected EventDelegate syncDel;
    /// <summary>
    /// Index into the hero's CurrentEquipment list. isEquipped and the enchantment lookups assume
    /// it is in range.
    /// </summary>
    protected int slotIndex = 0;
    /// <summary>
    /// Decides which delegate Cleanup runs. InitNoContext resets it and EquipGear sets it after a
    /// successful equip.
    /// </summary>
    protected bool didEquip = false;

    protected bool hasContext
    {
        get
        {
            return targetHeroId != null;
        }
    }

    /// <summary>
    /// The hero id is stored before InitNoContext so that its stock labeling and stat bonuses see
    /// the context. SetUpEnchantment must come after it, because InitNoContext hides the
    /// enchantment grid.
    /// </summary>
    public void Init(string entityTemplateId, string heroEntityID, int slot, EventDelegate equipSuccessDel, EventDelegate syncDel)
    {
        targetHeroId = heroEntityID;
        this.equipSuccessDel = equipSuccessDel;
        this.syncDel = syncDel;
        slotIndex = slot;

        InitNoContext(entityTemplateId);

        SetUpEnchantment(heroEntityID, entityTemplateId);
    }

    /// <summary>
    /// When called directly, targetHeroId keeps its previous value, which is null on a fresh panel,
    /// so the view is read-only.
    /// </summary>
    public void InitNoContext(string entityTemplateId)
    {
        // Hidden here; only SetUpEnchantment, called from Init, shows it again.
        EnchantmentGrid.gameObject.SetActive(false);

        targetEntityTemplateId = entityTemplateId;
        didEquip = false;

        StatLabel1.text = string.Empty;
        StatLabel2.text = string.Empty;
        StatLabel3.text = string.Empty;
        StatLabel4.text = string.Empty;
        // Resets the cursor so the stats fill in from the first label.
        targetStatLabel = StatLabel1;

        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(targetEntityTemplateId, false);
        ItemComponent itemStats = entityTemplate.GetComponent<ItemComponent>();

        UpdateStockLabeling();

        AssetComponent asset = entityTemplate.GetComponent<AssetComponent>();
        // In the callback, the loaded icon is parented to GearSlot with its transform reset. The
        // slot's border sprite is cleared and the icon is drawn one depth above the slot widget. A
        // null icon leaves the slot unchanged.
        ServiceLocator.ResourceCache.Create(asset.FramedIcon, GearSlot, delegate (GameObject icon)
           {
               if (icon != null)
               {
                   GearSlot.AddChild(icon);
                   icon.transform.localPosition = Vector3.zero;
                   icon.transform.localScale = Vector3.one;

                   //remove the border
                   GearSlot.GetComponent<UISprite>().spriteName = string.Empty;
                   icon.GetComponent<UIWidget>().depth = (GearSlot.GetComponent<UIWidget>().depth + 1);
               }
           }, false);

        //// add stats
        SetTargetStatLabel(JB.Loc("stat_strength"), itemStats.Strength);
        SetTargetStatLabel(JB.Loc("stat_intellect"), itemStats.Intellect);
        SetTargetStatLabel(JB.Loc("stat_agility"), itemStats.Agility);
        SetTargetStatLabel(JB.Loc("stat_physical_attack"), itemStats.PhysicalAttack);
        SetTargetStatLabel(JB.Loc("stat_armor"), itemStats.Armor);
        SetTargetStatLabel(JB.Loc("stat_magic_power"), itemStats.MagicPower);
        SetTargetStatLabel(JB.Loc("stat_magic_resist"), itemStats.MagicResistance);
        SetTargetStatLabel(JB.Loc("stat_hp"), itemStats.MaxHitPoints);
        SetTargetStatLabel(JB.Loc("stat_life_steal"), itemStats.LifeSteal);
        SetTargetStatLabel(JB.Loc("stat_critical_strike"), itemStats.CriticalStrike);
        SetTargetStatLabel(JB.Loc("stat_healing_power"), itemStats.HealingPower);
        SetTargetStatLabel(JB.Loc("stat_dodge"), itemStats.Dodge);
        SetTargetStatLabel(JB.Loc("stat_armor_penetration"), itemStats.ArmorPenetration);
        SetTargetStatLabel(JB.Loc("stat_spell_penetration"), itemStats.SpellPenetration);

        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public override void OnAnotherPopupClosed()
    {
        UpdateStockLabeling();
    }

    public void UpdateStockLabeling()
    {
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(targetEntityTemplateId, false);
        ItemComponent itemStats = entityTemplate.GetComponent<ItemComponent>();

        NameLabel.text = JB.Loc(targetEntityTemplateId, "Items");

        double ownValue = GameState.Player.GetResourceValue(targetEntityTemplateId);
        // N0 rounds and groups digits, for example 1234 becomes "1,234" in an English culture.
        StockLabel.text = JB.LocWithParams("stock_label", Hash.Create("quantity", ownValue.ToString("N0")));

        Dictionary<string, object> args = new Dictionary<string, object>();
        // Passes the hero to the requirement checks below. With no context the value is null.
        args["HeroID"] = targetHeroId;

        RequiresLabel.text = string.Empty;
        RequiresQty.text = string.Empty;
        FlavorLabel.text = string.Empty;

        // Only HeroLevelRequirement entries of the Equip set are shown. If there are several, the
        // last one's level wins.
        if (itemStats.Requirements.GetRequirementSetByName("Equip") != null)
        {
            foreach (Requirement req in itemStats.Requirements.GetRequirementSetByName("Equip").Requirements)
            {
                if (req.Type == "HeroLevelRequirement")
                {
                    RequiresLabel.text = JB.LocWithParams("requires_label", Hash.Create("req", string.Empty));
                    RequiresQty.text = JB.LocWithParams("level_label", Hash.Create("level", req.Value.ToString("N0")));
                }
            }
        }

        // Branch order matters: no context, then already equipped, then requirements met, then
        // craftable with none owned, and finally disabled.
        if (!hasContext)
        {
            EquipButton.isEnabled = false;
            EquipLabel.text = JB.Loc("ok_label");
        }
        else if (isEquipped())
        {
            EquipLabel.text = JB.Loc("ok_label");
            setFlavorLabel(JB.Loc("gear_equipped"));
            StockLabel.text = JB.Loc("equipped");
        }
        else if (itemStats.Requirements.Check("Equip", null, args).Success)
        {
            EquipButton.state = UIButtonColor.State.Normal;
            RequiresQty.color = Color.white;

            //requirements are met, but we don't have any to equip
            if (ownValue <= 0 && itemStats.IsCraftable())
            {
                //we can make it, unlock recipe
                EquipLabel.text = JB.Loc("recipe_label");
            }
            else if (ownValue <= 0)
            {
                // A null forgeId means the active map has no forge building, so the forge option
                // is not offered.
                MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
                String forgeId = mapScene.FindForgeBuilding();
                if (CheckForge(targetEntityTemplateId) && forgeId != null)
                {
                    EquipLabel.text = JB.Loc("forge_button_text");
                }
                else
                {
                    //we can't make or enhance it
                    EquipLabel.text = JB.Loc("equip_label");
                    EquipButton.isEnabled = false;
                }
            }
            else
            {
                //cool we can equip it
                setFlavorLabel(JB.Loc("gear_on_equip"));
                EquipLabel.text = JB.Loc("equip_label");
            }
        }
        else if (ownValue == 0 && itemStats.IsCraftable())
        {
            //we can craft it, show recipe button
            EquipButton.state = UIButtonColor.State.Normal;
            EquipLabel.text = JB.Loc("recipe_label");
        }
        else
        {
            //requirements are not met, just show equip
            EquipButton.isEnabled = false;
            EquipLabel.text = JB.Loc("equip_label");
        }
    }

    protected bool CheckForge(string etId)
    {
        return ServiceLocator.JobManager.IsForgeable(etId);
    }

    protected void setFlavorLabel(string label)
    {
        // Flavor text takes the place of the requirement labels; both are hidden here.
        RequiresLabel.gameObject.SetActive(false);
        RequiresQty.gameObject.SetActive(false);
        FlavorLabel.gameObject.SetActive(true);

        FlavorLabel.text = label;
    }

    /// <summary>
    /// Compares the slot's template id with this item. Without context it is false, and the hero
    /// lookup is never reached.
    /// </summary>
    protected bool isEquipped()
    {
        if (!hasContext)
        {
            return false;
        }

        EntityPersistentData heroData = GameState.Player.Heroes[targetHeroId];
        List<string> slots = heroData.Stats.CurrentEquipment;

        return slots[slotIndex] == targetEntityTemplateId;
    }

    /// <summary>
    /// Writes "label: value" into the current cursor label and then advances the cursor. Zero
    /// quantities are skipped and do not use a label. Example: strength 10, equipped, enchant bonus
    /// 0.5 gives floor(10*0.5)=5 and the text "Strength: +10 [F483FEFF]+5", where the bracket tag
    /// colors the bonus.
    /// </summary>
    protected void SetTargetStatLabel(string label, double quantity)
    {
        if (quantity != 0 && targetStatLabel != null)
        {
            string statText = label + ": ";
            // Percentage stats are detected by comparing localized label text. For example, 2.5
            // becomes "+2.5%" and -2.5 becomes "-2.5%".
            if (label == JB.Loc("stat_rfind") || label == JB.Loc("stat_sfind"))
            {
                // ResourceFind and SpiritFind should be a percentage
                if (quantity > 0)
                {
                    statText += "+";
                }
                statText += quantity.ToString("N1") + "%";
            }
            else
            {
                if (quantity > 0)
                {
                    string bonus = string.Empty;
                    // The enchantment bonus appears only if the item is equipped, the gear can be
                    // enchanted and capacity is above zero.
                    if (isEquipped() &&
                        ServiceLocator.EnchantmentManager.GetMaxEnchantmentLevelForGear(targetEntityTemplateId) > 0 &&
                        ServiceLocator.EnchantmentManager.GetCurrentEnchantmentCapacity() > 0)
                    {
                        int level = ServiceLocator.EnchantmentManager.GetGearEnchantmentLevel(GameState.Player.Heroes[targetHeroId], slotIndex);
                        // The bonus is floored, so 7 * 0.5 = 3.5 shows as +3.
                        int multiplier = Mathf.FloorToInt((float)quantity * (float)ServiceLocator.EnchantmentManager.GetEnchantmentBonusForLevel(level));
                        bonus = " [F483FEFF]+" + multiplier.ToString("N0");
                    }
                    statText = statText + "+" + quantity.ToString("N0") + bonus;
                }
                else
                {
                    // Negative values already carry their minus sign, so no prefix is added.
                    statText = statText + quantity.ToString("N0");
                }
            }
            targetStatLabel.text = statText;

            //commence hackery ahead, increment the label anchor
            if (targetStatLabel == StatLabel4)
            {
                // After the fourth label the cursor becomes null; the null check above then skips
                // every later stat.
                targetStatLabel = null;
            }
            else if (targetStatLabel == StatLabel3)
            {
                targetStatLabel = StatLabel4;
            }
            else if (targetStatLabel == StatLabel2)
            {
                targetStatLabel = StatLabel3;
            }
            else if (targetStatLabel == StatLabel1)
            {
                targetStatLabel = StatLabel2;
            }
        }
    }

    /// <summary>
    /// Shows the grid only when this gear is in the hero's slot and enchantment capacity is above
    /// zero. Example: max 3, current 1 shows icons 0 to 2, fills only icon 0 and hides the rest.
    /// </summary>
    private void SetUpEnchantment(string heroEntityId, string gearId)
    {
        // Indexes Heroes directly, so the hero id must exist in the player's heroes.
        EntityPersistentData heroData = GameState.Player.Heroes[heroEntityId];
        List<string> slots = heroData.Stats.CurrentEquipment;

        if (slots[slotIndex] == gearId &&
            ServiceLocator.EnchantmentManager.GetCurrentEnchantmentCapacity() > 0)
        {
            EnchantmentGrid.gameObject.SetActive(true);

            int maxLevel = ServiceLocator.EnchantmentManager.GetMaxEnchantmentLevelForGear(gearId);
            int currentLevel = ServiceLocator.EnchantmentManager.GetGearEnchantmentLevel(heroData, slotIndex);

            for (int i = 0; i < EnchantmentLevelIcons.Length; i++)
            {
                var icon = EnchantmentLevelIcons[i];
                icon.gameObject.SetActive(i + 1 <= maxLevel);
                icon.FilledIconRoot.SetActive(i + 1 <= currentLevel);
            }
            
            // Re-lays out the grid after the icons are toggled, so the hidden ones leave no gaps.
            EnchantmentGrid.Reposition();
        }
        else
        {
            EnchantmentGrid.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Mirrors the UpdateStockLabeling cascade, so the button's action matches the label it shows.
    /// </summary>
    public void EquipGear()
    {
        if (recipePanel != null)
        {
            //recipe menu is open, don't let player queue more equips
            return;
        }

        // When equipped or without context the button reads OK and just closes the panel.
        if (isEquipped() || !hasContext)
        {
            Close();
            return;
        }

        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(targetEntityTemplateId, false);
        ItemComponent itemStats = entityTemplate.GetComponent<ItemComponent>();

        Dictionary<string, object> args = new Dictionary<string, object>();
        args["HeroID"] = targetHeroId;

        MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        String forgeId = mapScene.FindForgeBuilding();

        // Owned and allowed: equips, sets the flag Cleanup checks, and closes.
        if (GameState.Player.GetResourceValue(targetEntityTemplateId) > 0 && itemStats.Requirements.Check("Equip", null, args).Success)
        {
            ServiceLocator.GearManager.EquipGear(targetHeroId, targetEntityTemplateId, slotIndex);
            didEquip = true;
            Close();
        }
        else if (GameState.Player.GetResourceValue(targetEntityTemplateId) > 0)
        {
            ServiceLocator.UIManager.ShowFlyupText(itemStats.Requirements.GetLocalizedMessage("Equip", args), FlyupTextBehavior.DEFAULT, "FlyupText", 0f);
        }
        else if (itemStats.IsCraftable() && recipePanel == null)
        {
            recipePanel = ServiceLocator.UIManager.OpenPopupImmediate<GearRecipePanel>("GearRecipePanel", false, false);
            recipePanel.Init(targetEntityTemplateId, this);
            // Draws the recipe popup one depth below this panel.
            recipePanel.GetComponent<UIPanel>().depth = (GetComponent<UIPanel>().depth - 1);
        }
        else if (CheckForge(targetEntityTemplateId) && forgeId != null)
        {
            // None owned and not craftable, but forgeable with a forge present, so the jobs popup
            // opens.
            ServiceLocator.JobManager.ShowJobsPopup(targetEntityTemplateId, false);
        }
        else
        {
            if (!itemStats.IsCraftable())
            {
                ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_equip_gear"), FlyupTextBehavior.DEFAULT, "FlyupText", 0f);
            }
            else
            {
                ServiceLocator.UIManager.ShowFlyupText(itemStats.Requirements.GetLocalizedMessage("Equip", args), FlyupTextBehavior.DEFAULT, "FlyupText", 0f);
            }
        }
    }

    /// <summary>
    /// Slides 140 units left when start is true and right otherwise, starting from the last target.
    /// Example: to.x=0 gives a slide from 0 to -140, and the next false call slides from -140 back
    /// to 0.
    /// </summary>
    public void PlaySlideTween(bool start)
    {
        TweenPosition positionTween = GetComponent<TweenPosition>();
        if (start)
        {
            positionTween.from = positionTween.to;
            positionTween.to = new Vector3(positionTween.from.x - 140, positionTween.from.y, positionTween.from.z);
        }
        else
        {
            positionTween.from = positionTween.to;
            positionTween.to = new Vector3(positionTween.from.x + 140, positionTween.from.y, positionTween.from.z);
        }
        positionTween.ResetToBeginning();
        positionTween.Play();
    }

    /// <summary>
    /// Closes the recipe popup first so it does not outlive the panel that opened it.
    /// </summary>
    public override void Close()
    {
        if (recipePanel != null)
        {
            recipePanel.Close();
        }

        base.Close();
    }

    /// <summary>
    /// didEquip is only set through EquipGear with context, which requires Init to have stored
    /// equipSuccessDel. syncDel is null-checked because InitNoContext alone never sets it.
    /// </summary>
    public override void Cleanup()
    {
        if (didEquip)
        {
            equipSuccessDel.Execute();
        }
        else if (syncDel != null)
        {
            syncDel.Execute();
        }

        base.Cleanup();
    }

    public delegate void EquipCallback(string gearEtID, int gearSlot);
}
