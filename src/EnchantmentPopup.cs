/*
 * Shows a hero picker, the selected hero's gear slots and an animated character rig, and routes
 * each slot click either to enchanting or to equipping gear. Init selects the first hero in the
 * picker. Choosing a different hero refreshes the slots with a full reset and rebuilds the rig.
 * UpdateGearSlots fills targetEquipment, which ShowEquipGearPanel later reads by slot index, so
 * UpdateGearSlots must run before any slot click. The stats panel calls back into OnGearEquip by
 * method name, which refreshes the slots without destroying icons and plays the rig's equip
 * animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnchantmentPopup : PopupBehavior 
{
	public UILabel HeroNameLabel;
	public HeroSelectScrollView HeroSelectScrollView;
	public GearEntry[] GearEntries;

	public GameObject CenterContainer;

	public GameObject HeroRigContainer;
	public UISprite HeroRigTargetImage;
	
	protected GameObject rig;
	/// <summary>
	/// Gear ids by slot index, set by UpdateGearSlots and read by ShowEquipGearPanel.
	/// </summary>
	private List<string> targetEquipment;
	
	/// <summary>
	/// Template id of the hero on display; every refresh uses it as the key into
	/// GameState.Player.Heroes.
	/// </summary>
	private string selectedHeroEtID;

	public void Init()
	{
		HeroSelectScrollView.Init(OnHeroClicked, string.Empty);
        // Assumes the picker holds at least one hero; selecting it sets selectedHeroEtID, which
        // every later refresh depends on.
        OnHeroClicked(HeroSelectScrollView.heroItems[0]);

		ServiceLocator.UIManager.OnPopupReady(this);
	}

	private void OnHeroClicked(HeroSelectItem item)
	{
		// Clicking the hero that is already selected does nothing, so the slots and the rig are
		// not rebuilt.
		if (item.heroEntityId != selectedHeroEtID)
		{
			selectedHeroEtID = item.heroEntityId;
			// The picker is reset before SetSelected, so the clicked item's selection is applied
			// last.
			HeroSelectScrollView.Reset();
			HeroNameLabel.text = item.CharacterName.text;
			item.SetSelected(true);

			// A full reset destroys each slot's existing icon before setting up the new hero's
			// gear.
			UpdateGearSlots(true);
			UpdateRig();
		}
	}
	
	/// <summary>
	/// One parameterless handler per slot, each mapping its slot to a zero-based index for
	/// OnGearClicked.
	/// </summary>
	public void OnGearClicked1() 
	{
		OnGearClicked(0);
	}
	public void OnGearClicked2() 
	{
		OnGearClicked(1);
	}
	public void OnGearClicked3() 
	{
		OnGearClicked(2);
	}
	public void OnGearClicked4() 
	{
		OnGearClicked(3);
	}
	public void OnGearClicked5() 
	{
		OnGearClicked(4);
	}
	public void OnGearClicked6() 
	{
		OnGearClicked(5);
	}
	private void OnGearClicked(int slot)
	{
		GearEntry entry = GearEntries[slot];
		// Enchantable gear is checked in order: a maximum enchant level of zero means the gear
		// can't be enchanted, a reached maximum blocks it, and otherwise the enchant popup opens.
		// Gear that is neither enchantable, equippable nor craftable ignores the click.
		if (entry.Enchantable)
		{
			if (ServiceLocator.EnchantmentManager.GetMaxEnchantmentLevelForGear(entry.GearId) == 0)
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_can_not_enchant"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
			}
			else if (ServiceLocator.EnchantmentManager.MaxEnchantmentLevelForGearReached(entry))
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("enchantment_max_level_reached"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
			}
			else
			{
				ShowEnchantPopupForGear(entry);
			}
		}
		else if ( entry.Equippable || entry.Craftable)
		{	
			ShowEquipGearPanel(slot);
		}
	}

	private void ShowEnchantPopupForGear(GearEntry gear)
	{
		EnchantGearPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<EnchantGearPopup>("EnchantGearPopup", true, false);
		// When the enchant popup closes, the slots are refreshed without a full reset, so they
		// keep their icons.
		popup.OnClose = delegate () 
		{ 
            UpdateGearSlots();
            return; 
        };

		popup.Init(gear);
	}

	private void ShowEquipGearPanel(int slot)
	{
		// targetEquipment is filled by UpdateGearSlots: the next level's gear, or at the last level
		// the current equipment.
		string gearSlot = targetEquipment[slot];

		GearStatsPanel panel = ServiceLocator.UIManager.OpenPopupImmediate<GearStatsPanel>("GearStatsPanel", true, false);
		panel.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);

		// The panel calls these delegates by method name, so the parameter order must match
		// OnGearEquip: index 0 is the gear id and index 1 is the slot index.
		EventDelegate equipCallback = new EventDelegate();
		equipCallback.target = this;
		equipCallback.methodName = "OnGearEquip";
		equipCallback.parameters[0].value = gearSlot;
		equipCallback.parameters[1].value = slot;

		EventDelegate syncCallback = new EventDelegate();
		syncCallback.target = this;
		syncCallback.methodName = "SyncPopup";

		panel.Init(gearSlot, selectedHeroEtID, slot, equipCallback, syncCallback);
	}

	private void OnGearEquip(string equipEt, int slotIndex)
	{
		GearEntries[slotIndex].PlayAnimation();
        //Only full reset if the stats panel closed. Currently the only close in this pop-up is back to the main screen, where there's no need for a full reset
		UpdateGearSlots(false);

		rig.GetComponent<RigComponent>().PlayEquipAnimation();

		// After the slot refresh, reads the hero's equipment level and reports it as a stats
		// count, together with the class, sex and equipped gear id.
		EntityPersistentData hero = GameState.Player.Heroes[selectedHeroEtID];
		int gearLevel = (int)hero.Stats.EquipmentLevel;
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, false);
		StatisticsComponent stats = entityTemplate.GetComponent<StatisticsComponent>();
		
		ServiceLocator.Stats.Count ("hero","gear", hero.EntityTemplateId, gearLevel.ToString (), stats.Class, stats.Sex, equipEt);
		ServiceLocator.SoundManager.PlayClip("GM_UI_Apply_Gear_01");
	}

	public void UpdateGearSlots(bool fullReset = false)
	{
		EntityPersistentData hero = GameState.Player.Heroes[selectedHeroEtID];
		GameObject ett = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, false);
		StatisticsComponent ettStats = ett.GetComponent<StatisticsComponent>();

		// Copy the current equipment in case an item is equipped and causes a change inside the loop
		// Very weird, but it can happen where equipping an item changes the number of equipped items
		List<string> currentEq = new List<string>();
		currentEq.AddRange(hero.Stats.CurrentEquipment);

		// Target gear comes from the next equipment level. For example, at level 2 the code reads
		// EquipmentLevels[3]. If the array has only 3 entries, the hero is at the last level and
		// the slots show a copy of the current equipment.
		int nextLevel = (int)hero.Stats.EquipmentLevel + 1;

		// At the last equipment level there is no next set, and the slots show the current equipment.
		if(ettStats.EquipmentLevels.Length > nextLevel)
		{
			string levelEQ = ettStats.EquipmentLevels[nextLevel].EquipmentCollection;
			GameObject gearET = ServiceLocator.EntityTemplates.getEntityTemplateByName(levelEQ, false);
			CollectionComponent equipment = gearET.GetComponent<CollectionComponent>();
			targetEquipment = equipment.Equipment;
		}
		else
		{
			targetEquipment = currentEq;
		}
		// The loop runs over the target gear count, so GearEntries needs at least that many
		// entries.
		for(int i = 0; i < targetEquipment.Count; i++)
		{
			// Only a full reset destroys existing icons; otherwise SetupForEnchantment receives
			// the slot with its icon still in place.
			if(fullReset && GearEntries[i].Icon != null)
			{
				Destroy(GearEntries[i].Icon);
				GearEntries[i].Icon = null;
			}
			GearEntries[i].SetupForEnchantment(hero, i, targetEquipment[i]);
		}
	}

	public void UpdateRig()
	{
		// Any previous rig is destroyed first, so the rig == null check below passes whenever the
		// template has a rig.
		if (rig != null)
		{
			Destroy(rig);
			rig = null;
		}

		// Grab the asset component off the players hero track and load useing the hero's equipment
		EntityPersistentData hero = GameState.Player.Heroes[selectedHeroEtID];
		GameObject ett = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, false);
		
		if (ett.HasComponent<AssetComponent>())
		{
			AssetComponent baseAsset = ett.GetComponent<AssetComponent>();
			
			if (!string.IsNullOrEmpty(baseAsset.Rig) && rig == null)
			{
				JuiceboxCharacterController chara = JuiceboxCharacterController.LoadCharacter(baseAsset, null);
				rig = chara.gameObject;
				// Parenting, scaling and the render binding are done in the callback passed to
				// Init rather than straight away.
				rig.AddComponent<RigComponent>().Init(hero, "TownIdle", delegate() 
				{
					// AddChild first parents the rig to this popup, and its parent is then moved
					// to HeroRigContainer. The 0.85 scale shrinks it in x and y only.
					gameObject.AddChild(rig);
					rig.transform.parent = HeroRigContainer.transform;
					rig.transform.localPosition = Vector3.zero;
					rig.transform.localScale = new Vector3(0.85f, 0.85f, 1f);

					UItk2dObject object2d = rig.AddComponent<UItk2dObject>();
					// Draws the rig through HeroRigTargetImage in front render mode.
					object2d.m_target = HeroRigTargetImage;
					object2d.m_type = UItk2dObject.RenderType.FRONT;
					
					rig.GetComponent<RigComponent>().DoTownAnimation = true;
				});
			}
		}
	}
}
