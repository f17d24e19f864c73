/*
 * Popup for staffing a fixture's defense with heroes split into leader and defender slots. Setup
 * loads saved hero ids from the fixture's DefensiveData into Leaders and Troops, refreshLeaders
 * and refreshTroops rebuild one chiclet per hero plus empty-slot chiclets, and UpdateLabels
 * recomputes counts, total HP and power. Clicking an empty slot opens a QuestHeroSelectPopup that
 * calls back through AssignHero to toggle heroes, and OnHeroSelectClosed sends both lists to
 * PvpManager to start and sync the defense.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class DefenseHeroSelectPopup : PopupBehavior, IHeroSelectInterface {
	public UILabel Title;
	public UILabel NumLeadersLabel;
	public UILabel NumDefendersLabel;
	public UILabel TotalHPValueLabel;
	public UILabel PowerValueLabel;

	public GameObject FullyStaffedHeader;
	public GameObject PartialStaffedHeader;

	public UIGrid LeaderPanel;
	public UIGrid DefenderPanel;

	/// <summary>
	/// Rebuilt from scratch on every refresh; holds the leader chiclets in grid order, filled slots
	/// first.
	/// </summary>
	[NonSerialized]
	public List<HeroChiclet> LeaderChiclets = new List<HeroChiclet>();

	[NonSerialized]
	public List<HeroChiclet> TroopChiclets = new List<HeroChiclet>();

	/// <summary>
	/// Hero ids assigned as leaders, in assignment order; SetHero adds only while the count is
	/// below leaderCapacity.
	/// </summary>
	[NonSerialized]
	public List<string> Leaders;

	[NonSerialized]
	public List<string> Troops;

	/// <summary>
	/// Selection popup opened by an empty-slot click; while it is set, another click opens no
	/// second one and UpdateLabels syncs its item selection.
	/// </summary>
	protected QuestHeroSelectPopup HeroSelect;

	protected InteractionController Controller;
	protected DefensiveComponent DefensiveComponent;

	/// <summary>
	/// Sum of a base attack stat over every map fixture, added to the heroes' power in
	/// UpdateLabels.
	/// </summary>
	protected int defensePower = 0;

	/// <summary>
	/// Total heroes allowed, from PvpManager; canStart and the staffed headers compare the selected
	/// count with this, not with leaderCapacity plus defenderCapacity.
	/// </summary>
	protected int heroCapacity = 0;
	protected int defenderCapacity;
	protected int leaderCapacity;

	/// <summary>
	/// True once this fixture's saved defense has any hero id; it reads DefensiveData directly, not
	/// the lists being edited in the popup.
	/// </summary>
	protected bool isActive
	{ get{
			return GameState.Map.Fixtures[Controller.EntityId].Defensive.HeroIds.Count > 0;
	}}

	protected bool canStart
	{ get {
		return (numSelectedHeroes() == heroCapacity);
	} }

	#region Initialization

	/// <summary>
	/// Must run before the popup is used: it sets Controller and creates Leaders and Troops, which
	/// the other methods read.
	/// </summary>
	public void Setup(InteractionController controller)
	{
		Controller = controller;

		heroCapacity = ServiceLocator.PvpManager.TotalDefenseCapacity;

		defensePower = 0;

		// Each fixture whose template has statistics adds base MagicPower when its primary
		// attribute is Intellect and base PhysicalAttack otherwise, truncated to int; values 12.7
		// and 30.2 add 12 and 30.
		foreach (KeyValuePair<string, EntityPersistentData> item in GameState.Map.Fixtures)
		{
			var template = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.Value.EntityTemplateId);
			if(template.GetComponent<StatisticsComponent>() != null)
			{
				var duplicateStats = template.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(item.Value.Stats);
				if(template.GetComponent<StatisticsComponent>().PrimaryAttribute == "Intellect")
				{
					defensePower += (int)duplicateStats["MagicPower"]["base"];	
				}
				else
				{
					defensePower += (int)duplicateStats["PhysicalAttack"]["base"];	
				}

			}
		}

		Title.text = JB.Loc("gatehouse_title");
		
		var template1 = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
		this.DefensiveComponent = template1.GetComponent<DefensiveComponent>();

		Leaders = new List<string>();
		Troops = new List<string>();
		
		leaderCapacity = DefensiveComponent.LeaderCount;
		defenderCapacity = DefensiveComponent.DefenderCount;

		// A fixture with no defense yet gets an empty DefensiveData stored on it, so later reads
		// find one.
		var data = GameState.Map.Fixtures[Controller.EntityId].Defensive;
		if(data == null)
		{
			data = GameState.Map.Fixtures[Controller.EntityId].Defensive = new DefensiveData();
		}

		if (data.HeroIds != null) {
			// Saved ids are replayed through SetHero in order, skipping null and empty entries, so
			// the first ones fill leader slots and the rest go to defenders; the index plays no
			// part in placement.
			for (int i = 0; i < data.HeroIds.Count; ++i) {
				if (((string) data.HeroIds [i]) != string.Empty && (string) data.HeroIds [i] != null) {
					SetHero (data.HeroIds [i], i, null);
				}
			}
		}

		refreshLeaders();
		refreshTroops();
		UpdateLabels();

		ServiceLocator.UIManager.OnPopupReady(this);
	}

	#endregion

	public override void PlayOpenAnim()
	{
		// Both scroll panels draw one depth above the popup's own panel so their chiclets render
		// over it.
		LeaderPanel.transform.parent.gameObject.GetComponent<UIPanel>().depth = this.gameObject.GetComponent<UIPanel>().depth + 1;
		DefenderPanel.transform.parent.gameObject.GetComponent<UIPanel>().depth = this.gameObject.GetComponent<UIPanel>().depth + 1;

		base.PlayOpenAnim();
	}

	/// <summary>
	/// True while either group still has an open slot.
	/// </summary>
	public bool CanAssignMore() {
		return Leaders.Count < leaderCapacity || Troops.Count < defenderCapacity;
	}

	#region Leader Panel
	public void refreshLeaders()
	{
		// Old chiclets are removed and destroyed at once so the grid holds only the new ones when
		// Reposition runs.
		LeaderChiclets = new List<HeroChiclet>();

		foreach (Transform child in LeaderPanel.GetChildList())
		{
			LeaderPanel.RemoveChild(child);
			GameObject.DestroyImmediate(child.gameObject);
		}

		foreach (string heroID in Leaders)
		{
			var go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet hero = go.GetComponent<HeroChiclet>();
			hero.LabelMode = HeroLabelMode.LevelOnly;
			hero.Init(GameState.Player.Heroes[heroID], true, true);
			LeaderChiclets.Add(hero);
			go.GetComponent<UIDragScrollView>().enabled = true;
			go.GetComponent<UIButton>().enabled = true;
			go.GetComponent<BoxCollider>().enabled = true;
			go.GetComponent<UIDragScrollView>().scrollView = LeaderPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			go.GetComponent<UIButton>().onClick.Add(GetLeaderClickedDelegate(heroID));
			go.name = heroID + "_leader";
			LeaderPanel.AddChild(go.transform);
			go.transform.localScale = new Vector3(0.75f, 0.75f, 1);
		}

		// Remaining capacity becomes empty-slot chiclets; a count of zero or below adds none.
		int count = leaderCapacity - Leaders.Count;
		for(int i = 0; i < count; ++i) {
			var go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet hero = go.GetComponent<HeroChiclet>();

			hero.LabelMode = HeroLabelMode.LevelOnly;
			hero.EmptySlotGO.SetActive(true);
			LeaderChiclets.Add(hero);
			go.GetComponent<UIDragScrollView>().enabled = true;
			go.GetComponent<UIButton>().enabled = true;
			go.GetComponent<BoxCollider>().enabled = true;
			go.GetComponent<UIButton>().normalSprite = "EmptyChicletSlot";
			go.GetComponent<UIButton>().hoverSprite = "EmptyChicletSlot";
			go.GetComponent<UIButton>().pressedSprite = "EmptyChicletSlot";
			hero.Border.gameObject.SetActive(false);
			go.GetComponent<UIDragScrollView>().scrollView = LeaderPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			// Empty slots open hero selection, while filled slots remove their own hero.
			go.GetComponent<UIButton>().onClick.Add(OnHeroChicletClicked());
			go.name = i + "_leader_empty";
			LeaderPanel.AddChild(go.transform);
			go.transform.localScale = new Vector3(0.75f, 0.75f, 1);
		}

		LeaderPanel.Reposition();
	}

	/// <summary>
	/// Only a hero currently in Leaders is removed; the rebuild waits for the end of the frame
	/// because it destroys the chiclet whose click is being handled.
	/// </summary>
	public void onLeaderClicked(string heroId)
	{
		if (Leaders.Contains(heroId)) {
			Leaders.Remove(heroId);
			StartCoroutine(delayedRefreshLeaders());
		}
	}

	protected System.Collections.IEnumerator delayedRefreshLeaders()
	{
		yield return new WaitForEndOfFrame();
		
		refreshLeaders();
		UpdateLabels();
		// After a removal the selection popup opens if it is not already open.
		OnHeroChicletClicked().Execute();
	}

	public EventDelegate GetLeaderClickedDelegate(string heroId)
	{
		return new EventDelegate(() => onLeaderClicked(heroId));
	}
	#endregion

	#region Troop Panel
	public void onTroopClicked(string heroId)
	{
		if (Troops.Contains(heroId)) {
			Troops.Remove(heroId);
			StartCoroutine(delayedRefreshTroops());
		}
	}

	protected System.Collections.IEnumerator delayedRefreshTroops()
	{
		yield return new WaitForEndOfFrame();
		
		refreshTroops();
		UpdateLabels();
		OnHeroChicletClicked().Execute();
	}

	public EventDelegate GetTroopClickedDelegate(string heroId)
	{
		return new EventDelegate(() => onTroopClicked(heroId));
	}

	public void refreshTroops() {
		TroopChiclets = new List<HeroChiclet>();

		foreach (Transform child in DefenderPanel.GetChildList())
		{
			DefenderPanel.RemoveChild(child);
			GameObject.DestroyImmediate(child.gameObject);
		}

		foreach (string heroID in Troops)
		{
			var go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet hero = go.GetComponent<HeroChiclet>();
			hero.LabelMode = HeroLabelMode.LevelOnly;
			hero.Init(GameState.Player.Heroes[heroID], true, true);
			TroopChiclets.Add(hero);
			go.GetComponent<UIDragScrollView>().enabled = true;
			go.GetComponent<UIButton>().enabled = true;
			go.GetComponent<BoxCollider>().enabled = true;
			go.GetComponent<UIDragScrollView>().scrollView = DefenderPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			go.GetComponent<UIButton>().onClick.Add(GetTroopClickedDelegate(heroID));
			go.name = heroID + "_troop";
			DefenderPanel.AddChild(go.transform);
			go.transform.localScale = new Vector3(0.75f, 0.75f, 1);
		}

		int count = defenderCapacity - Troops.Count;
		for(int i = 0; i < count; ++i) {
			var go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet hero = go.GetComponent<HeroChiclet>();
			hero.LabelMode = HeroLabelMode.LevelOnly;
			hero.EmptySlotGO.SetActive(true);
			TroopChiclets.Add(hero);
			go.GetComponent<UIDragScrollView>().enabled = true;
			go.GetComponent<UIButton>().enabled = true;
			go.GetComponent<BoxCollider>().enabled = true;
			go.GetComponent<UIButton>().normalSprite = "EmptyChicletSlot";
			go.GetComponent<UIButton>().hoverSprite = "EmptyChicletSlot";
			go.GetComponent<UIButton>().pressedSprite = "EmptyChicletSlot";
			hero.Border.gameObject.SetActive(false);
			go.GetComponent<UIDragScrollView>().scrollView = DefenderPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			go.GetComponent<UIButton>().onClick.Add(OnHeroChicletClicked());
			go.name = i + "_troop_empty";
			DefenderPanel.AddChild(go.transform);
			go.transform.localScale = new Vector3(0.75f, 0.75f, 1);
		}

		DefenderPanel.Reposition();
	}

	#endregion

	/// <summary>
	/// Each call builds a new delegate; the popup is opened and set up with this popup as its owner
	/// only when none is held.
	/// </summary>
	public EventDelegate OnHeroChicletClicked() {
		return new EventDelegate(() => {
			if (HeroSelect == null) {
				HeroSelect = ServiceLocator.UIManager.OpenPopupImmediate<QuestHeroSelectPopup>("QuestHeroSelectPopup", true);
				HeroSelect.Setup(this, 0, null);
				UpdateLabels();
			}
		});
	}

	/// <summary>
	/// Gives the first child of parent a depth one above it, trying HeroChiclet, then UIWidget,
	/// then UISprite; children after the first are left alone.
	/// </summary>
	private void updateChildDepth(UISprite parent)
	{
		Transform child = parent.gameObject.transform;
		if (child.childCount > 0)
		{
			GameObject childObject = child.GetChild(0).gameObject;
			if(childObject.HasComponent<HeroChiclet>())
			{
				childObject.GetComponent<HeroChiclet>().UpdateDepth(parent.depth + 1);
			}
			else if(childObject.HasComponent<UIWidget>())
			{
				childObject.GetComponent<UIWidget>().depth = parent.depth + 1;
			}
			else if (childObject.HasComponent<UISprite>())
			{
				childObject.GetComponent<UISprite>().depth = parent.depth + 1;
			}
		}
	}

	/// <summary>
	/// Reports up to five leader ids to stats, padding missing ones with empty strings; leaders
	/// after the fifth are not reported.
	/// </summary>
	public override void Close()
	{
		if(Leaders != null)
		{

			string leader0 = string.Empty;
			string leader1 = string.Empty;
			string leader2 = string.Empty;
			string leader3 = string.Empty;
			string leader4 = string.Empty;

			if(Leaders.Count > 0 )
			{
				leader0 = Leaders[0];
			}
			if(Leaders.Count > 1 )
			{
				leader1 = Leaders[1];
			}
			if(Leaders.Count > 2 )
			{
				leader2 = Leaders[2];
			}
			if(Leaders.Count > 3 )
			{
				leader3 = Leaders[3];
			}
			if(Leaders.Count > 4 )
			{
				leader4 = Leaders[4];
			}
			
			ServiceLocator.Stats.Count("pvp", "defense_leaders", leader0, leader1, leader2, leader3, leader4);
		}

		base.Close();
	}

	#region Interface requirements

	protected int numSelectedHeroes()
	{
		return Troops.Count + Leaders.Count;	
	}

	protected void UpdateLabels()
	{
		// The partial header shows while fewer than heroCapacity heroes are selected, the full one
		// otherwise, including when over capacity.
		if(numSelectedHeroes() < heroCapacity)
		{
			PartialStaffedHeader.SetActive(true);
			FullyStaffedHeader.SetActive(false);
		}
		else 
		{
			PartialStaffedHeader.SetActive(false);
			FullyStaffedHeader.SetActive(true);
		}

		NumLeadersLabel.text = JB.LocWithParams("gatehouse_defend_label", Hash.Create("amount", Leaders.Count.ToString() + "/" + leaderCapacity.ToString()));
		NumDefendersLabel.text = JB.LocWithParams("gatehouse_defend_label", Hash.Create("amount", Troops.Count.ToString() + "/" + defenderCapacity.ToString()));


		double totalHP = 0.0;
		double power = 0.0;

		// HP sums each hero's base MaxHitPoints; power sums each hero's GetPower truncated to int,
		// plus the fixture-wide defensePower from Setup.
		List<string> heroIds = Leaders.Concat(Troops).ToList();

		for(int i = 0; i < heroIds.Count; ++i)
		{
			if (heroIds[i] != null && heroIds[i] != string.Empty)
			{

				EntityPersistentData hero = GameState.Player.Heroes[heroIds[i]];
				var heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId);
				Dictionary<string, Dictionary<string, float>> duplicateStats = heroTemplate.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(hero.Stats);

				totalHP += duplicateStats["MaxHitPoints"]["base"];

				power += (int)heroTemplate.GetComponent<StatisticsComponent>().GetPower(hero);
			}
		}
		power += defensePower;

		PowerValueLabel.text = JB.LocWithParams("gatehouse_power_label", Hash.Create("amount", power.ToString()));
		TotalHPValueLabel.text = JB.LocWithParams("gatehouse_hp_label", Hash.Create("amount", totalHP.ToString()));


		// Items for heroes in either list are marked selected and all others cleared, keeping the
		// selection popup in step with the panels.
		if(HeroSelect != null)
		{
			List<QuestHeroSelectItem> heroSelectItems = HeroSelect.GetHeroSelectItems();
			if(heroSelectItems != null)
			{
				foreach(QuestHeroSelectItem item in heroSelectItems)
				{
					if(Leaders.Contains(item.heroEntityId))
						item.SetSelected(true, false);
					else if(Troops.Contains (item.heroEntityId))
						item.SetSelected(true, false);
					else
						item.SetSelected(false, false);
				}
			}
		}
	}

	public string CurrentEntityTemplateId()
	{
		return null;
	}

	/// <summary>
	/// Troops come before leaders here, the reverse of the order UpdateLabels uses.
	/// </summary>
	public string[] CurrentSelectedHeroes()
	{
		return Troops.ToArray().Concat(Leaders.ToArray()).ToArray();
	}

	public HeroSelectIconType GetHeroSelectIconType()
	{
		return HeroSelectIconType.Attribute;
	}

	/// <summary>
	/// Toggles a hero: one already in either list is removed and only that panel is rebuilt; a new
	/// one is placed by SetHero and both panels are rebuilt. index and selectedItem do not affect
	/// placement.
	/// </summary>
	public void AssignHero(string heroId, int index, QuestHeroSelectItem selectedItem)
	{
		if(Leaders.Contains(heroId))
		{
			Leaders.Remove(heroId);
			refreshLeaders ();
			UpdateLabels();

			return;
		}

		if(Troops.Contains(heroId))
		{
			Troops.Remove(heroId);
			refreshTroops ();
			UpdateLabels();

			return;
		}

		SetHero(heroId, index, selectedItem);
		refreshLeaders();
		refreshTroops();
		UpdateLabels();
	}

	/// <summary>
	/// Fills leader slots first, then defenders: with leaderCapacity 1 and defenderCapacity 2,
	/// heroes A, B, C, D become leader A and troops B and C, and D is dropped without notice.
	/// </summary>
	public void SetHero(string heroID, int index, QuestHeroSelectItem selectedItem)
	{
		if(!Leaders.Contains(heroID) && Leaders.Count < leaderCapacity)
		{
			Leaders.Add(heroID);
		}
		else if(!Troops.Contains(heroID) && Troops.Count < defenderCapacity)
		{
			Troops.Add(heroID);
		}
	}

	/// <summary>
	/// Copies of both lists go to StartDefending, then the defense is synced.
	/// </summary>
	public void OnHeroSelectClosed()
	{
		ServiceLocator.PvpManager.StartDefending(Controller.EntityId, Leaders.ToList(), Troops.ToList());
		ServiceLocator.PvpManager.SyncDefense(false);
	}

	#endregion
}
