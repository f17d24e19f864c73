/*
 * Drives one gear slot of a hero. Setup resolves the gear template, creates or re-tints its framed
 * icon, and sets the Equipped, Equippable, Craftable and Enchantable flags together with the plus
 * icon and its label to match what the player can do with the item. SetupForEnchantment wraps
 * Setup for an enchantment view: it hides the entry when no gear id is given, and shows filled and
 * empty level icons only for gear that is currently equipped in its slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GearEntry : MonoBehaviour
{
    public GameObject IconRoot;
    public GameObject Icon;
    public UIButton Button;
    public UIButton PlusIcon;
    public UILabel CraftLabel;
    public UIParticleSystem EquipPFX;

    public UIGrid EnchantmentGrid;
    public EnchantmentLevelIcon[] EnchantmentLevelIcons;

    /// <summary>
    /// All four flags are cleared at the start of each Setup. An equipped entry gets Equipped and
    /// Enchantable. An unequipped one gets at most one of Equippable or Craftable.
    /// </summary>
    public bool Equipped;
    public bool Equippable;
    public bool Craftable;
    public bool Enchantable;
    public EntityPersistentData Hero;
    public string GearId;
    public int Slot;

    public void SetupForEnchantment(EntityPersistentData heroData, int slot, string gearId)
    {
        // A slot with no gear (the current equipment after the last promotion) is hidden.
        gameObject.SetActive(!string.IsNullOrEmpty(gearId));
        // Returning here keeps Setup from looking up a template for an empty id.
        if (string.IsNullOrEmpty(gearId))
        {
            return;
        }
        this.Setup(heroData, slot, gearId);

        List<string> equippedGear = heroData.Stats.CurrentEquipment;

        // Slot and GearId were just set by Setup, so this tests whether the hero currently wears
        // this exact gear in this slot.
        if (equippedGear[Slot] == GearId)
        {
            EnchantmentGrid.gameObject.SetActive(true);

            int maxEnchantLevel = ServiceLocator.EnchantmentManager.GetMaxEnchantmentLevelForGear(gearId);
            int currentEnchantLevel = ServiceLocator.EnchantmentManager.GetGearEnchantmentLevel(heroData, slot);

            // Icon z stands for level z + 1. For example, with a maximum of 3 and a current level
            // of 1, icons 0 to 2 are shown, only icon 0 is filled, and any further icons are
            // hidden.
            for (int z = 0; z < this.EnchantmentLevelIcons.Length; z++)
            {
                EnchantmentLevelIcon levelIcon = this.EnchantmentLevelIcons[z];
                levelIcon.gameObject.SetActive(z + 1 <= maxEnchantLevel);
                levelIcon.FilledIconRoot.SetActive(z + 1 <= currentEnchantLevel);
            }

            // Re-lays out the grid after icons were shown or hidden.
            this.EnchantmentGrid.Reposition();
        }
        else
        {
            EnchantmentGrid.gameObject.SetActive(false);
        }
    }

    public void Setup(EntityPersistentData heroData, int slot, string gearId)
    {
        this.Slot = slot;
        Hero = heroData;
        GearId = gearId;
        // Entries can be set up again for other gear, so every flag starts from false.
        Equipped = false;
        Equippable = false;
        Craftable = false;
        Enchantable = false;

        GameObject gear = ServiceLocator.EntityTemplates.getEntityTemplateByName(gearId);

        AssetComponent assetComponent = gear.GetComponent<AssetComponent>();
        List<string> equippedGear = heroData.Stats.CurrentEquipment;
        ItemComponent itemComponent = gear.GetComponent<ItemComponent>();

        Dictionary<string, object> reqContextEquip = new Dictionary<string, object>();
        // The equip requirement checks below are evaluated in the context of this hero's id.
        reqContextEquip["HeroID"] = heroData.EntityId;

        PlusIcon.gameObject.SetActive(true);
        CraftLabel.gameObject.SetActive(true);

        // The icon is created through a callback only when none exists yet. Later setups reuse the
        // existing icon and only change its tint.
        if (this.Icon == null)
        {
            ServiceLocator.ResourceCache.Create(assetComponent.FramedIcon, IconRoot, (GameObject go) =>
            {
                if (go != null)
                {
                    // Clean up any icons that might already be here
                    foreach (Transform child in IconRoot.transform)
                    {
                        UnityEngine.Object.DestroyImmediate(child.gameObject);
                    }

                    this.Icon = go;
                    this.IconRoot.AddChild(this.Icon);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    // Drawn one depth above the widget of the root's parent so that it sits over
                    // it.
                    go.GetComponent<UIWidget>().depth = this.IconRoot.transform.parent.gameObject.GetComponent<UIWidget>().depth + 1;
                    go.GetComponent<UIBasicSprite>().width = go.GetComponent<UIBasicSprite>().height = GameConstants.UI_SIZE_MEDIUM + 2;
                    // Gear not equipped in this slot is drawn at 40% alpha. The check uses the
                    // Slot and GearId fields as they stand when the callback runs.
                    if (equippedGear[this.Slot] != GearId)
                    {
                        go.GetComponent<UIWidget>().color = new Color(1f, 1f, 1f, 0.4f);
                    }
                }
            });
        }
        else
        {
            // A reused icon may have been dimmed by an earlier setup, so the equipped case
            // explicitly restores full alpha.
            if (equippedGear[this.Slot] != GearId)
            {
                Icon.GetComponent<UIWidget>().color = new Color(1f, 1f, 1f, 0.4f);
            }
            else
            {
                Icon.GetComponent<UIWidget>().color = new Color(1f, 1f, 1f, 1f);
            }
        }

        if (equippedGear[this.Slot] == GearId)
        {
            // Equipped gear needs no action prompt, so the plus icon and its label are hidden.
            PlusIcon.gameObject.SetActive(false);
            CraftLabel.gameObject.SetActive(false);
            Equipped = true;
            Enchantable = true;
        }
        else
        {
            Button.enabled = true;
            PlusIcon.enabled = true;

            // Cases are tried in order. The first two are green: owned and equippable by this
            // hero, then craftable now and equippable. The next two are yellow: owned but failing
            // the equip requirements, then craftable now but not equippable. Otherwise the prompt
            // is hidden.
            if (GameState.Player.GetResourceValue(GearId) > 0 && itemComponent.Requirements.Check("Equip", null, reqContextEquip).Success)
            {
                // Item just sitting around (not in use)
                PlusIcon.defaultColor = new Color(0f, 1f, 0.545098f);
                PlusIcon.hover = new Color(0f, 1f, 0.545098f);
                PlusIcon.pressed = new Color(0f, 1f, 0.545098f);
                PlusIcon.disabledColor = new Color(0f, 1f, 0.545098f);
                CraftLabel.text = JB.Loc("equip_label");
                Equippable = true;
            }
            else if (itemComponent.Requirements.Check("Equip", null, reqContextEquip).Success && itemComponent.CanCraftCurrently())
            {
                // Item where we have the stuff to craft it
                PlusIcon.defaultColor = new Color(0f, 1f, 0.545098f);
                PlusIcon.hover = new Color(0f, 1f, 0.545098f);
                PlusIcon.pressed = new Color(0f, 1f, 0.545098f);
                PlusIcon.disabledColor = new Color(0f, 1f, 0.545098f);
                CraftLabel.text = JB.Loc("craft_label");
                Craftable = true;
            }
            else if (GameState.Player.GetResourceValue(GearId) > 0)
            {
                // Have a copy but not equippable
                PlusIcon.defaultColor = Color.yellow;
                PlusIcon.hover = Color.yellow;
                PlusIcon.pressed = Color.yellow;
                PlusIcon.disabledColor = Color.yellow;
                CraftLabel.text = JB.Loc("equip_label");
                Equippable = true;
            }
            else if (itemComponent.CanCraftCurrently())
            {
                // Item where we have the stuff to craft it
                PlusIcon.defaultColor = Color.yellow;
                PlusIcon.hover = Color.yellow;
                PlusIcon.pressed = Color.yellow;
                PlusIcon.disabledColor = Color.yellow;
                CraftLabel.text = JB.Loc("craft_label");
                Craftable = true;
            }
            else
            {
                // There's nothing we can do here except inspect it to see why we need to equip it
                PlusIcon.gameObject.SetActive(false);
                CraftLabel.gameObject.SetActive(false);
            }

            // Applies the newly set button colours at once rather than waiting for a state change.
            PlusIcon.UpdateColor(true);
        }
    }

    public void PlayAnimation()
    {
        // Plays the equip particle effect.
        this.EquipPFX.Play();
    }
}
