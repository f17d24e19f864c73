/*
 * Holds one side of a combat, either offense or defense, and keys each combatant's GameObject,
 * health bar and CombatEntryComponent by entity id in parallel dictionaries. ActiveHeroes and
 * ActiveUnits track who is still alive. AddHero, AddCreature and AddFixture register combatants,
 * build their health bars and wire load callbacks. Heroes and creatures report to OnHeroLoaded, so
 * the combat manager learns when the team is ready. Damage, wards, heals, revives, energy and hate
 * are written into the combat manager's current round log. Update and LateUpdate drive entries in
 * entity-id order from a cached sorted list, which keeps the simulation deterministic.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CombatTeam
{
	/// <summary>
	/// Ids of heroes still counted as alive. DamageEntry removes an id on a kill, ReviveEntry adds
	/// it back and RemoveHero drops it, and IsDefeated reads the count.
	/// </summary>
	public List<string> ActiveHeroes;
	/// <summary>
	/// Ids of creatures and fixtures still counted as alive, maintained the same way as
	/// ActiveHeroes by DamageEntry and ReviveEntry.
	/// </summary>
	public List<string> ActiveUnits;
	/// <summary>
	/// Decides Name, Type, health bar color, which global buffs apply, whether a gatehouse can
	/// exist and whether units count toward loading.
	/// </summary>
	public bool IsOffense;

	// The gobject dictionaries
	public Dictionary<string, GameObject> All;
	/// <summary>
	/// Hero GameObjects only. Their count is the base of the loading total in OnHeroLoaded.
	/// </summary>
	public Dictionary<string, GameObject> Heroes;
	/// <summary>
	/// Creatures and fixtures. GetCreatureEntry searches these keys, and offense units count toward
	/// loading.
	/// </summary>
	public Dictionary<string, GameObject> Units;
	/// <summary>
	/// One health bar instance per entity id. RemoveHero destroys the bar as well as removing the
	/// key.
	/// </summary>
	public Dictionary<string, GameObject> HealthBars;
	/// <summary>
	/// The main per-id lookup used by nearly every combat method here. GetSortedEntries builds its
	/// ordered copy from these values.
	/// </summary>
	public Dictionary<string, CombatEntryComponent> Entries;
	public List<CombatEntryComponent> AbilitiesFiring;

	public int Power;
	/// <summary>
	/// Starts at 1 in the constructor, and nothing in this class changes it.
	/// </summary>
	public float PillageMod;

	/// <summary>
	/// Template ids appended by AddCreature, one per call, with no check for duplicates.
	/// </summary>
	public List<string> CreatureTypes;

	// always sorted by entityId
	public List<BaseAIRoutine> CombatAIRoutines;
	/// <summary>
	/// Start is the only place in this class that sorts this list and CombatAIRoutines, using the
	/// same entity-id comparison as GetSortedEntries.
	/// </summary>
	public List<RigComponent> CombatRigs;
	/// <summary>
	/// Row formations in the order they were added, each linked to the next through AdjacentRow.
	/// UpdateFormations prunes the empty ones.
	/// </summary>
	public List<IFormation> Formations;

	public const string	TEAM_OFFENSE = "Offense";
	public const string	TEAM_DEFENSE = "Defense";
	/// <summary>
	/// Either "AttackPvP" or "DefendPvP", chosen in the constructor from IsOffense.
	/// </summary>
	public string Type;
	/// <summary>
	/// Lazily built copy of Entries ordered by entity id. Once built, only RemoveHero changes it,
	/// so entries added afterwards are not inserted here.
	/// </summary>
	protected List<CombatEntryComponent> sortedEntries;
	/// <summary>
	/// Leader heroes allowed to use abilities, at most 6 when added, reordered by combat row in
	/// AddHero. GetAbilityHeroIds hands out this same list.
	/// </summary>
	protected List<string> commanderHeroes;
	protected List<string> usedHeroes;
	protected List<string> traitQueue;

	protected GameObject teamWard;
	protected GameObject teamWardHealthBar;
	/// <summary>
	/// Number of OnHeroLoaded calls so far, compared against the team's loading total.
	/// </summary>
	protected int	loadedHeroes;
	/// <summary>
	/// Queue that plays end-of-match animations. PlayEndAnimations replaces it on each call.
	/// </summary>
	protected PumpQueue actionPump;

	/// <summary>
	/// Cached result of the one-time gatehouse scan. It can stay null.
	/// </summary>
	private CombatEntryComponent m_Gatehouse;
	protected bool m_HasScannedForGatehouse = false;

	public string Name
	{
		get
		{
			if (IsOffense)
			{
				return TEAM_OFFENSE;
			}
			return TEAM_DEFENSE;
		}
	}

	/// <summary>
	/// True as soon as any commander hero has a pending ability. Only commanders are checked, not
	/// every entry.
	/// </summary>
	public bool IsAbilityFiring
	{
		get
		{
			foreach (string entityId in commanderHeroes)
			{
				if (Entries[entityId].HasPendingAbility)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Example: a defense whose gatehouse is still alive with no heroes or units left is not
	/// defeated, because HasGateHouse is true and GateDestroyed is false.
	/// </summary>
	public bool IsDefeated
	{
		get
		{
			return GateDestroyed || (!HasGateHouse && ActiveHeroes.Count == 0 && ActiveUnits.Count == 0);
		}
	}

	/// <summary>
	/// Always false for offense. For defense it is true only when a gatehouse exists and is no
	/// longer alive.
	/// </summary>
	public bool GateDestroyed
	{
		get
		{
			if (IsOffense)
			{
				return false;
			}
			CombatEntryComponent gateHouse = Gatehouse;
			if (gateHouse != null && !gateHouse.IsAlive)
			{
				return true;
			}
			return false;
		}
	}

	public bool HasGateHouse
	{
		get
		{
			return Gatehouse != null;
		}
	}

	/// <summary>
	/// The scan runs once, on the first read for a defense team. The flag is set before scanning,
	/// so a null result is cached even if entries are added later, and if several entries match,
	/// the last one enumerated wins.
	/// </summary>
	public CombatEntryComponent Gatehouse
	{
		get
		{
			if (IsOffense)
			{
				return null;
			}
			if (!m_HasScannedForGatehouse)
			{
				m_HasScannedForGatehouse = true;
				foreach (KeyValuePair<string, CombatEntryComponent> pair in Entries)
				{
					// Matches on the exact Inherits string of the entity template's
					// JuiceboxGameObjectComponent.
					if (pair.Value.EntityTemplate.GetComponent<JuiceboxGameObjectComponent>().Inherits == "e_building_gatehouse_base")
					{
						m_Gatehouse = pair.Value;
					}
				}
			}
			return m_Gatehouse;
		}
	}

	public Dictionary<string, List<Buff>> GlobalBuffs;

	/// <summary>
	/// In PvP, offense reads buffs from the combat player's map and defense from the opponent's
	/// map. Outside PvP only offense gets buffs, and defense receives a fresh empty dictionary.
	/// </summary>
	public Dictionary<string, List<Buff>> GetGlobalBuffs(CombatEntryComponent entry)
	{
		if (ServiceLocator.PvpManager.IsPvp)
		{
			if (IsOffense)
			{
				return ServiceLocator.BuffManager.GetAllActiveCombatBuffs(GameState.CombatPlayerMap, entry);
			}
			else
			{
				return ServiceLocator.BuffManager.GetAllActiveCombatBuffs(ServiceLocator.PvpManager.OpponentMap, entry);
			}
		}
		else if (IsOffense)
		{
			return ServiceLocator.BuffManager.GetAllActiveCombatBuffs(GameState.CombatPlayerMap, entry);
		}
		return new Dictionary<string, List<Buff>>();
	}

	/// <summary>
	/// Every collection starts empty and PillageMod starts at 1. Entries are added afterwards
	/// through the Add methods.
	/// </summary>
	public CombatTeam(bool isOffense)
	{
		IsOffense = isOffense;
		Type = IsOffense ? "AttackPvP" : "DefendPvP";

		All = new Dictionary<string, GameObject>();
		Heroes = new Dictionary<string, GameObject>();
		Units = new Dictionary<string, GameObject>();
		HealthBars = new Dictionary<string, GameObject>();
		Entries = new Dictionary<string, CombatEntryComponent>();
		ActiveHeroes = new List<string>();
		ActiveUnits = new List<string>();
		CreatureTypes = new List<string>();
		AbilitiesFiring = new List<CombatEntryComponent>();
		Formations = new List<IFormation>();

		commanderHeroes = new List<string> ();
		usedHeroes = new List<string> ();
		traitQueue = new List<string>();
		CombatAIRoutines = new List<BaseAIRoutine>();
		CombatRigs = new List<RigComponent>();

		PillageMod = 1f;
	}

	/// <summary>
	/// Both lists are sorted with string.Compare on entity id, the same order GetSortedEntries
	/// uses, so AI and rig order match entry order.
	/// </summary>
	public void Start()
	{
		// AIs
		CombatAIRoutines.Sort ((BaseAIRoutine a, BaseAIRoutine b) => 
		{
			return string.Compare(a.Entry.EntityId, b.Entry.EntityId);
		});

		// Rigs
		CombatRigs.Sort ((RigComponent a, RigComponent b) =>
		{
			return string.Compare(a.EntityId, b.EntityId);
		});
	}

	/// <summary>
	/// Destroys only the team ward object and leaves every dictionary and list as it is.
	/// </summary>
	public void Clear()
	{
		GameObject.Destroy (teamWard);
	}

	/// <summary>
	/// A duplicate id returns before anything is created. A leader becomes a commander only while
	/// fewer than 6 are registered and the combat manager allows abilities for this side.
	/// </summary>
	public void AddHero(string entityId, string entityTemplateId, GameObject go, bool isLeader, bool loadImmediate)
	{
		if (All.ContainsKey (entityId))
		{
			return;
		}

		All.Add (entityId, go);
		Heroes.Add (entityId, go);

		if (isLeader && commanderHeroes.Count < 6)
		{
			if ((IsOffense && ServiceLocator.CombatManager.AllowOffenseAbilities)
			    || (!IsOffense && ServiceLocator.CombatManager.AllowDefenseAbilities))
			{
				commanderHeroes.Add (entityId);
			}
		}
		// The bar is created first because InitHero takes its HealthBar component, along with
		// OnHeroLoaded as the load callback.
		GameObject healthBar = AddHealthBar(go, true);
		go.AddComponent<CombatEntryComponent>().InitHero (entityId, entityTemplateId, this, healthBar.GetComponent<HealthBar>(), OnHeroLoaded);

		// Buffs are computed after InitHero so GetGlobalBuffs receives the initialized entry.
		go.GetComponent<CombatEntryComponent>().GlobalBuffs = GetGlobalBuffs(go.GetComponent<CombatEntryComponent>());

		Entries.Add (entityId, go.GetComponent<CombatEntryComponent>());

		string transientId = null;

		// sort commanders
		if (commanderHeroes.Contains(entityId))
		{
			// Rebuilds commander order by CombatRow 0 to 3, scanning the whole list once per row,
			// so commanders in rows 2, 0, 1 become 0, 1, 2. A commander whose row falls outside 0
			// to 3 drops out of the list. A transient hero of the combat player is held back and
			// appended last, and only the last one found is kept.
			List<string> sortedIds = new List<string>();
			for (int i=0; i<4; i++)
			{
				foreach (string combatId in commanderHeroes)
				{
					if (GameState.CombatPlayer.TransientHeroes.ContainsKey(combatId))
					{
						transientId = combatId;
					}
					else if (Entries[combatId].CombatRow == i)
					{
						sortedIds.Add(combatId);
					}
				}
			}
			// The list is assigned before the transient append, but it is the same object, so the
			// append below still lands in commanderHeroes.
			commanderHeroes = sortedIds;

			if (!string.IsNullOrEmpty(transientId))
			{
				sortedIds.Add(transientId);
			}
		}

		// Hero bars are drawn at 0.3 scale, 75 units above the hero, with the label and ward parts
		// hidden.
		healthBar.transform.localScale = new Vector3(.3f, .3f, 1f);
		// Max HP must be set on the bar before UpdateHealthBar fills it.
		healthBar.GetComponent<HealthBar>().Init (ServiceLocator.CombatManager.GetEntryMaxHp(entityId));
		healthBar.GetComponent<HealthBar>().LabelRoot.SetActive(false);
		healthBar.GetComponent<HealthBar>().WardRoot.SetActive(false);
		healthBar.GetComponent<HealthBar>().Offset = new Vector3(0f, 75f, (float)PvpMapScene.TOP_LAYER_DEPTH);
		go.GetComponent<CombatEntryComponent>().UpdateHealthBar();
		HealthBars.Add(entityId, healthBar);



		ActiveHeroes.Add (entityId);

		if (IsOffense)
		{
			ServiceLocator.CombatManager.IncrementCounter("OffenseHeroesTotal");
		}
		else
		{
			ServiceLocator.CombatManager.IncrementCounter("DefenseHeroesTotal");
		}

		// When loadImmediate is false, OnLoaded for this hero is left to LoadAllHeroes. The
		// offense and defense branches register the same callback.
		if (loadImmediate)
		{
			if (!IsOffense)
			{
				go.GetComponent<RigComponent>().AwaitLoad(() => {
					go.GetComponent<CombatEntryComponent>().OnLoaded();
				});
			}
			else
			{
				go.GetComponent<RigComponent>().AwaitLoad(() => {
					go.GetComponent<CombatEntryComponent>().OnLoaded();
				});
			}
		}
	}

	/// <summary>
	/// Registers OnLoaded on each hero's rig load, and on offense on each unit's rig load too.
	/// Defense units are skipped, and AddFixture calls OnLoaded for fixtures itself.
	/// </summary>
	public void LoadAllHeroes ()
	{
		foreach (GameObject go in Heroes.Values) 
		{
			go.GetComponent<RigComponent>().AwaitLoad(() => {
				go.GetComponent<CombatEntryComponent>().OnLoaded();
			});
		}
		if (IsOffense)
		{
			foreach (GameObject go in Units.Values)
			{
				go.GetComponent<RigComponent>().AwaitLoad(() => {
					go.GetComponent<CombatEntryComponent>().OnLoaded();
				});
			}
		}
	}

	/// <summary>
	/// The total is heroes plus, on offense, units. For example, 3 heroes and 2 creatures fire
	/// OnTeamLoaded on the 5th call. The check is an exact equality, so it fires only when the
	/// count lands on the total.
	/// </summary>
	protected void OnHeroLoaded ()
	{
		loadedHeroes++;

		int total = Heroes.Count;
		if (IsOffense)
		{
			total += Units.Count;
		}

		if (loadedHeroes == total)
		{
			ServiceLocator.CombatManager.OnTeamLoaded();
		}
	}
	
	/// <summary>
	/// Counts living heroes from Entries using IsAlive, so it does not depend on ActiveHeroes.
	/// </summary>
	public int HeroesRemaining
	{
		get
		{
			int total = 0;
			foreach (CombatEntryComponent entry in Entries.Values)
			{
				if (entry.IsHero && entry.IsAlive)
				{
					total++;
				}
			}
			return total;
		}
	}

	/// <summary>
	/// Sets up formations on match start.
	/// </summary>
	public void SetupFormations()
	{
		// set up formations
		RowFormation[] formations = new RowFormation[4];
		// The array index is CombatRow, so one RowFormation is made per used row in 0 to 3.
		// Entries on row -1 or that cannot hold formations are left out.
		foreach (KeyValuePair<string, CombatEntryComponent> entry in Entries)
		{
			// skip invalid rows or entries that can't hold formations
			if (entry.Value.CombatRow == -1 || !entry.Value.HoldsFormation)
			{
				continue;
			}

			// init the formation if it's empty
			if (formations[entry.Value.CombatRow] == null)
			{
				// The formation is created on the first member for a row and told its team and
				// row.
				formations[entry.Value.CombatRow] = new RowFormation();
				formations[entry.Value.CombatRow].Team = this;
				formations[entry.Value.CombatRow].Row = entry.Value.CombatRow;
			}

			// add the entry
			formations[entry.Value.CombatRow].AddMember(entry.Value);
		}
		// Rows are added from back (3) to front (0), and empty rows are skipped, so links jump
		// gaps. For example, rows 3, 1, 0 link as 3→1→0.
		for (int i = formations.Count() - 1; i >= 0; i--)
		{
			if (formations[i] != null && formations[i].GetMembers().Count > 0)
			{
				AddFormation(formations[i]);
			}
		}
	}

	/// <summary>
	/// Each new formation becomes the AdjacentRow of the formation added just before it. The first
	/// formation added has nothing linked to it.
	/// </summary>
	public void AddFormation(IFormation formation)
	{
		if (Formations.Count > 0)
		{
			RowFormation prevFormation = Formations[Formations.Count - 1] as RowFormation;
			prevFormation.AdjacentRow = formation as RowFormation;
		}
		Formations.Add(formation);
	}

	/// <summary>
	/// The first pass skips an emptied neighbour by taking that neighbour's own AdjacentRow, one
	/// step per formation per call, then refreshes boundaries. The second pass removes empty
	/// formations. For example, in 3→1→0 with row 1 empty, row 3 now points to 0 and row 1 is
	/// dropped.
	/// </summary>
	public void UpdateFormations()
	{
		for (int i = Formations.Count - 1; i >= 0; i--)
		{
			RowFormation rf = Formations[i] as RowFormation;
			if (rf.AdjacentRow != null && rf.AdjacentRow.GetMembers().Count == 0)
			{
				rf.AdjacentRow = rf.AdjacentRow.AdjacentRow;
			}
			rf.UpdateBoundaries();
		}
		for (int j = Formations.Count - 1; j >= 0; j--)
		{
			if (Formations[j].GetMembers().Count == 0)
			{
				Formations.RemoveAt(j);
			}
		}
	}

	/// <summary>
	/// Built on the first call, sorted by entity id with string.Compare. After that the same list
	/// object is returned.
	/// </summary>
	public List<CombatEntryComponent> GetSortedEntries()
	{
		if (sortedEntries == null)
		{
			List<CombatEntryComponent> list = Entries.Values.ToList ();
			list.Sort((CombatEntryComponent a, CombatEntryComponent b) =>
			{
				return string.Compare(a.EntityId, b.EntityId);
			});
			sortedEntries = list;
			return list;
		}
		return sortedEntries;
	}

	/// <summary>
	/// Entries[entityId] must be read before Entries.Remove so the sorted cache can drop the same
	/// component. The GameObject stays in All.
	/// </summary>
	public void RemoveHero(string entityId)
	{
		GameObject.Destroy (HealthBars [entityId]);
		Heroes.Remove (entityId);
		HealthBars.Remove (entityId);
		ActiveHeroes.Remove (entityId);
		commanderHeroes.Remove (entityId);
		if (sortedEntries != null)
		{
			sortedEntries.Remove(Entries[entityId]);
		}
		Entries.Remove (entityId);
	}

	/// <summary>
	/// Adds one creature GameObject per call. Its id is looked up in PvpManager.AttackUnitData by
	/// template, and the last matching key wins. The dictionaries are set through the indexer, so a
	/// repeated id overwrites instead of throwing.
	/// </summary>
	public void AddCreature(string entityTemplateId, int amount, GameObject go)
	{
		CreatureTypes.Add (entityTemplateId);

		GameObject healthBar = AddHealthBar(go, true);
		string creatureId = null;
		// If no unit data matches the template, creatureId stays null.
		foreach (KeyValuePair<string, EntityPersistentData> entry in ServiceLocator.PvpManager.AttackUnitData)
		{
			if (entry.Value.EntityTemplateId == entityTemplateId)
			{
				creatureId = entry.Key;
			}
		}

		go.AddComponent<CombatEntryComponent>().InitCreature(entityTemplateId, creatureId, this, healthBar.GetComponent<HealthBar>(), OnHeroLoaded);

		go.GetComponent<CombatEntryComponent>().GlobalBuffs = GetGlobalBuffs(go.GetComponent<CombatEntryComponent>());

		// Creature bars use 0.5 scale with no base height. The HealthBar bone offset is added in
		// all three axes, while AddFixture copies only x and y.
		healthBar.transform.localScale = new Vector3(.5f, .5f, 1f);
		healthBar.GetComponent<HealthBar>().WardRoot.SetActive(false);
		healthBar.GetComponent<HealthBar>().LabelRoot.SetActive(false);
		Vector3 offset = new Vector3(0f, 0f, (float)PvpMapScene.TOP_LAYER_DEPTH);
		AssetComponent asset = go.GetComponent<CombatEntryComponent>().EntityTemplate.GetComponent<AssetComponent>();
		if (asset != null)
		{
			FixtureBone healthBone = asset.GetFixtureBone("HealthBar");
			if (healthBone != null)
			{
				offset += healthBone.Offset;
			}
		}
		healthBar.GetComponent<HealthBar>().Offset = offset;
		go.GetComponent<CombatEntryComponent>().UpdateHealthBar();
		// OnLoaded is hooked to the rig's load event here, not through AwaitLoad.
		go.GetComponent<RigComponent>().OnLoadedCallback += () => {
			go.GetComponent<CombatEntryComponent>().OnLoaded();
		};

		All[creatureId] = go;
		Units[creatureId] = go;
		HealthBars[creatureId] = healthBar;
		ActiveUnits.Add (creatureId);
		Entries[creatureId] = go.GetComponent<CombatEntryComponent>();
		int maxHp = (int)ServiceLocator.CombatManager.GetEntryMaxHp(creatureId);
		// When a creature joins a running combat, the round gets its full health, a zero ward and
		// an empty meter, so later lookups find the id.
		if (ServiceLocator.CombatManager.isStarted)
		{
			ServiceLocator.CombatManager.round.SetHealth(creatureId, maxHp);
			ServiceLocator.CombatManager.round.EntryWards.Add(creatureId, 0);
			ServiceLocator.CombatManager.round.SetMeter(creatureId, 0);
		}
		healthBar.GetComponent<HealthBar>().Init(maxHp);
	}

	/// <summary>
	/// Fixtures are added with Add, so a repeated id throws. OnLoaded runs immediately, and
	/// InitFixture gets no OnHeroLoaded callback, so fixtures never count toward team loading.
	/// </summary>
	public void AddFixture (string entityId, string entityTemplateId, GameObject go, GameObject destroyed)
	{
		All.Add (entityId, go);
		Units.Add (entityId, go);

		GameObject healthBar = AddHealthBar(go, false);
		go.AddComponent<CombatEntryComponent>().InitFixture (entityId, entityTemplateId, this, healthBar.GetComponent<HealthBar>(), destroyed);

		go.GetComponent<CombatEntryComponent>().GlobalBuffs = GetGlobalBuffs(go.GetComponent<CombatEntryComponent>());

		Entries.Add (entityId, go.GetComponent<CombatEntryComponent>());

		healthBar.transform.localScale = new Vector3(.4f, .4f, 1f);
		healthBar.GetComponent<HealthBar>().Init (ServiceLocator.CombatManager.GetEntryMaxHp(entityId));
		healthBar.GetComponent<HealthBar>().LabelRoot.SetActive(false);
		healthBar.GetComponent<HealthBar>().WardRoot.SetActive(false);
		// The base height of 75 is replaced by the bone's x and y, and the top-layer depth is
		// kept. For example, a bone at (10, 40) gives (10, 40, TOP_LAYER_DEPTH).
		Vector3 offset = new Vector3(0f, 75f, (float)PvpMapScene.TOP_LAYER_DEPTH);
		AssetComponent asset = go.GetComponent<CombatEntryComponent>().EntityTemplate.GetComponent<AssetComponent>();
		if (asset != null)
		{
			FixtureBone healthBone = asset.GetFixtureBone("HealthBar");
			if (healthBone != null)
			{
				offset.x = healthBone.Offset.x;
				offset.y = healthBone.Offset.y;
			}
			// The Effects bone, when present, sets where visual effects are placed on the fixture.
			FixtureBone effectBone = asset.GetFixtureBone("Effects");
			if (effectBone != null)
			{
				go.GetComponent<CombatEntryComponent>().EffectsPos.x = effectBone.Offset.x;
				go.GetComponent<CombatEntryComponent>().EffectsPos.y = effectBone.Offset.y;
			}
		}
		healthBar.GetComponent<HealthBar>().Offset = offset;
		go.GetComponent<CombatEntryComponent>().UpdateHealthBar();
		go.GetComponent<CombatEntryComponent>().OnLoaded();

		HealthBars.Add (entityId, healthBar);
		ActiveUnits.Add (entityId);
	}

	/// <summary>
	/// The fetched object is used directly as the bar and placed under the gameboard UI root. Its
	/// color follows the team's IsOffense, and it is shown only if combat has already started.
	/// </summary>
	public GameObject AddHealthBar(GameObject gameObject, bool isOffense)
	{
		GameObject healthBarPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HealthBar");

		AddGameboardUI(healthBarPrefab);
		healthBarPrefab.GetComponent<HealthBar>().SetColor(IsOffense ? HealthBar.OFFENSE_COLOR : HealthBar.DEFENSE_COLOR);
		healthBarPrefab.SetActive(ServiceLocator.CombatManager.isStarted);
		return healthBarPrefab;
	}

	/// <summary>
	/// Uses the entity-id order from GetSortedEntries.
	/// </summary>
	public void InitAI ()
	{
		// NOTE - this is done in a specific order to maintain some semblance of deterministic behavior
		List<CombatEntryComponent> list = GetSortedEntries();
		foreach (CombatEntryComponent entry in list)
		{
			entry.InitAI ();
		}
	}

	public void KillAI ()
	{
		// NOTE - this does not need to be done in a specific order
		foreach (CombatEntryComponent entry in Entries.Values)
		{
			entry.KillAI();
		}
	}

	/// <summary>
	/// AI is stopped before the per-entry cleanup. Each entry's tween, named by its entity id, is
	/// stopped, then its sounds and effects are cleared and it returns to idle.
	/// </summary>
	public void ShutDown ()
	{
		// prep tween/states
		KillAI();

		foreach (CombatEntryComponent entry in Entries.Values)
		{
			iTween.StopByName(entry.EntityId);
			entry.StopLocalSounds();
			entry.ClearVisualEffects();
			entry.ClearStatusEffects();
			entry.PlayIdle();
		}
	}

	/// <summary>
	/// Any earlier pump is destroyed so repeated calls don't overlap. Each entry gets a callback
	/// followed by a pause: a fixed 0.2 s stagger for a defeated defense, otherwise a random 0.05
	/// to 0.1 s.
	/// </summary>
	public void PlayEndAnimations()
	{
		if (actionPump != null)
		{
			actionPump.Destroy();
		}
		actionPump = new PumpQueue();
		actionPump.Interval = 0f;

		// play random win/lose anims
		foreach (CombatEntryComponent entry in Entries.Values)
		{
			actionPump.AddCallback(CreateDelegateForEndAnimation(entry), null);
			if (!IsOffense && IsDefeated)
			{
				actionPump.AddPause(0.2f);
			}
			else
			{
				actionPump.AddPause (UnityEngine.Random.Range (0.05f, 0.1f));
			}
		}
		
		actionPump.Start();
	}

	/// <summary>
	/// The outcome is evaluated when the pump fires, not when it is queued. Own defeat plays death,
	/// the other team's defeat plays victory, and anything else plays idle.
	/// </summary>
	public TimeoutHandler CreateDelegateForEndAnimation(CombatEntryComponent entry)
	{
		return () => 
		{
			if (IsDefeated)
			{
				entry.PlayDeath();
			}
			else if ((IsOffense && ServiceLocator.CombatManager.Defense.IsDefeated)
			         || (!IsOffense && ServiceLocator.CombatManager.Offense.IsDefeated))
			{
				entry.PlayVictory();
			}
			else
			{
				entry.PlayIdle();
			}
		};
	}

	/// <summary>
	/// Formations, entry logic and AI advance only while combat is started, active, unpaused and
	/// not in bullet time. Rig animation timers and skeletons advance on every call.
	/// </summary>
	public void Update(float deltaTime)
	{
		if (ServiceLocator.CombatManager.isStarted && !ServiceLocator.CombatManager.isPaused && !ServiceLocator.CombatManager.isBulletTime  && ServiceLocator.CombatManager.isActive)
		{
			UpdateFormations();
		}

		// Rebuilds the sorted cache if it was cleared so the loop below has a list.
		if (sortedEntries == null)
		{
			// weird things can happen to this
			GetSortedEntries();
		}

		// These run in order of CombatEntryId
		for (int i = 0; i < sortedEntries.Count; i++)
		{
			RigComponent rigComponent = sortedEntries[i].gameObject.GetComponent<RigComponent>();
			if (rigComponent)
			{
				rigComponent.UpdateAnimationTimer (deltaTime);
				rigComponent.SkeletonController.OnUpdate (deltaTime);
			}

			if (ServiceLocator.CombatManager.isStarted && !ServiceLocator.CombatManager.isPaused && !ServiceLocator.CombatManager.isBulletTime && ServiceLocator.CombatManager.isActive)
			{
				sortedEntries[i].OnUpdate (deltaTime);
				// AI runs after the entry's own update for the same frame.
				sortedEntries [i].AIRoutine.Update (deltaTime);
			}
		}
	}

	/// <summary>
	/// Skeleton late updates run in the same entity-id order as Update.
	/// </summary>
	public void LateUpdate()
	{
		if (sortedEntries == null)
		{
			// weird things can happen to this
			GetSortedEntries();
		}

		// These run in order of CombatEntryId
		for (int i = 0; i < sortedEntries.Count; i++)
		{
			RigComponent rigComponent = sortedEntries[i].gameObject.GetComponent<RigComponent>();
			if (rigComponent)
			{
				rigComponent.SkeletonController.OnLateUpdate ();
			}
		}
	}

	//--------
	// Damage
	//--------
	public bool DamageEntry (CombatEntryComponent target, CombatEntryComponent dealer, int damage, bool isCrit, bool isAbility)
	{
		// In animations-only mode, every hit reports success without touching health, wards,
		// meters or hate.
		if (ServiceLocator.CombatManager.AnimationsOnly)
		{
			return true;
		}
		// Invincible targets reject the hit and nothing changes.
		if (target.IsInvincible)
		{
			return false;
		}
		bool isValid = false;
		if (target.IsAlive)
		{
			RoundBattleLog round = ServiceLocator.CombatManager.CurrentRound;
			MasterTuningComponent tuning = MasterTuningComponent.Instance;
			isValid = true;

			// disbatch damage
			int wardCost = DamageEntryWard(round, target.EntityId, damage);
			// Only what the ward did not absorb reaches health. For example, 100 damage against a
			// 30 ward leaves 70, and a target at 50 health then dies.
			damage -= wardCost;
			Dictionary<string, float> stats = target.GetStats();
			int finalDamage = 0;
			int targetHealth = round.GetHealth(target.EntityId);

			// kill target
			if (targetHealth <= damage)
			{
				// On a kill, hate and the reported damage use the remaining health, not the full
				// hit.
				finalDamage = targetHealth;
				GenerateDamageHate(dealer, target, targetHealth);

				// A dead entry's energy meter is emptied.
				round.SetHealth(target.EntityId, 0);
				round.SetMeter(target.EntityId, 0);

				// remove id from active heroes
				if (target.IsHero)
				{
					// Heroes leave ActiveHeroes and everything else leaves ActiveUnits, which
					// feeds IsDefeated.
					ActiveHeroes.Remove(target.EntityId);
				}
				else
				{
					ActiveUnits.Remove(target.EntityId);
				}
			}
			// reduce hp
			else
			{
				finalDamage = damage;
				GenerateDamageHate(dealer, target, finalDamage);
				round.SetHealth(target.EntityId, targetHealth - damage);

				// charge energy for receiving damage
				if (!target.HasPendingAbility && !target.IsEnergyChargePrevented)
				{
					// int damage divided by the float stat gives a float. For example, 20 damage
					// against 200 MaxHitPoints is 10, squared to 100, times EnergyDefenseMod, then
					// the buff modifier, then truncated to int.
					float baseEnergy = (float)Math.Pow(damage / stats["MaxHitPoints"] * 100, 2) * stats["EnergyDefenseMod"];
					float modifiedEnergy = baseEnergy * ServiceLocator.BuffManager.GetAbilityEnergyModifier(target);
					round.SetMeter(target.EntityId, round.GetMeter(target.EntityId) + (int)modifiedEnergy);
				}

				// charge energy for dealing damage
				if (!isAbility && !dealer.IsEnergyChargePrevented)
				{
					Dictionary<string, float> dealerStats = dealer.GetStats();
					// The crit multiplier is truncated to an int before use.
					int critMod = isCrit ? (int)tuning.CRITICALMultiplier : 1;
					// Dealer energy does not scale with damage: EnergyAttackMod × ENERGYMax ×
					// crit. It is only gained on non-ability hits that leave the target alive.
					float baseEnergy = (float)(dealerStats["EnergyAttackMod"] * tuning.ENERGYMax * critMod);
					float modifiedEnergy = baseEnergy * ServiceLocator.BuffManager.GetAbilityEnergyModifier(dealer);
					round.SetMeter(dealer.EntityId, round.GetMeter(dealer.EntityId) + (int)modifiedEnergy);
				}
			}
		}
		return isValid;
	}

	//-------
	// Wards 
	//-------
	public bool ApplyEntryWard(CombatEntryComponent target, int amount)
	{
		// The += reads the existing value, so the id needs a ward entry first. AddCreature seeds
		// one during a running combat, and DamageEntryWard creates one on a first hit.
		bool isValid = false;
		if (target.IsAlive)
		{
			isValid = true;
			RoundBattleLog round = ServiceLocator.CombatManager.CurrentRound;
			round.EntryWards[target.EntityId] += amount;
			target.OnApplyWard();
		}
		return isValid;
	}

	/// <summary>
	/// Returns how much damage the ward absorbed and lowers the ward by that amount. For example,
	/// ward 30 with hit 100 returns 30 and leaves 0, and ward 30 with hit 10 returns 10 and leaves
	/// 20.
	/// </summary>
	public int DamageEntryWard(RoundBattleLog round, string entityId, int damage)
	{
		int wardCost = 0;
		if (!round.EntryWards.ContainsKey(entityId))
		{
			round.EntryWards [entityId] = 0;
		}
		if (round.EntryWards.ContainsKey(entityId))
		{
			int wardTotal = round.EntryWards[entityId];
			if (wardTotal > 0)
			{
				if (wardTotal <= damage)
				{
					// burst through wards
					wardCost = wardTotal;
					round.EntryWards [entityId] = 0;
				} 
				else
				{
					// chip 'em down
					wardCost = damage;
					round.EntryWards [entityId] = wardTotal - damage;
				}
			}
		}
		return wardCost;
	}

	//------------
	// Hate / Aggro
	//------------
	public void GenerateDamageHate(CombatEntryComponent dealer, CombatEntryComponent target, int damage)
	{
		// Each side's hate toward the other starts at INITIALHateMod. The dealer's hate grows by
		// damage × OUTGOINGHateMod regardless of distance, and the target's hate grows by damage ×
		// INCOMINGHateMod × distance factor.
		MasterTuningComponent tuning = MasterTuningComponent.Instance;

		if (!dealer.HateValues.ContainsKey(target.EntityId))
		{
			dealer.HateValues[target.EntityId] = tuning.INITIALHateMod;
		}
		if (!target.HateValues.ContainsKey(dealer.EntityId))
		{
			target.HateValues[dealer.EntityId] = tuning.INITIALHateMod;
		}

		//distance effects damage mods
		float distance = Math.Abs(Vector2.Distance(new Vector2(dealer.gameObject.transform.position.x, dealer.gameObject.transform.position.y), new Vector2(target.gameObject.transform.position.x, target.gameObject.transform.position.y)));
		// The factor is 1 / (distance / DISTANCEFallOffMod)², measured in the x/y plane. A
		// distance of twice the falloff gives 0.25.
		float distanceFactor = 1 / (float)(Math.Pow(Convert.ToDouble(distance) / tuning.DISTANCEFallOffMod, 2));

		//calculate hate gen
		float damageTargetToDealer = (float)(damage * distanceFactor * tuning.INCOMINGHateMod);
		float damageDealerToTarget = (float)(damage * tuning.OUTGOINGHateMod);

		//update hate
		dealer.HateValues[target.EntityId] += damageDealerToTarget;
		target.HateValues[dealer.EntityId] += damageTargetToDealer;
	}

	//--------
	// Healing
	//--------
	public bool HealEntry (CombatEntryComponent target, CombatEntryComponent dealer, int amount)
	{
		// Heals only living targets below max, capped at max. For example, 80/100 healed by 50
		// ends at 100 with 20 recovered. A target at full health returns false.
		bool isValid = false;
		if (target.IsAlive)
		{
			RoundBattleLog round = ServiceLocator.CombatManager.CurrentRound;

			int health = round.GetHealth(target.EntityId);
			int healthMax = (int)ServiceLocator.CombatManager.GetEntryMaxHp(target.EntityId);
			if (health < healthMax)
			{
				int finalHealth = Mathf.Min(health + amount, healthMax);
				int recovered = finalHealth - health;

				// Healing angers the opposing team, scaled by what was actually recovered.
				target.OpponentTeam.GenerateHealHate(dealer, recovered);

				round.SetHealth(target.EntityId, finalHealth);
				isValid = true;
			}
		}
		return isValid;
	}

	/// <summary>
	/// Every entry of this team gains hate toward the caster: recovered × HEALINGHateMod × distance
	/// factor, with distance measured from each entry.
	/// </summary>
	public void GenerateHealHate(CombatEntryComponent caster, int recovered)
	{
		MasterTuningComponent tuning = MasterTuningComponent.Instance;
		// not a lot of info here
		foreach (KeyValuePair<string, CombatEntryComponent> entry in Entries)
		{
			if (!entry.Value.HateValues.ContainsKey(caster.EntityId))
			{
				entry.Value.HateValues[caster.EntityId] = tuning.INITIALHateMod;
			}

			//distance effects damage mods  
			float distance = Math.Abs(Vector3.Distance(new Vector3(caster.gameObject.transform.position.x, caster.gameObject.transform.position.y), new Vector3(entry.Value.gameObject.transform.position.x, entry.Value.gameObject.transform.position.y)));
			float distanceFactor = 1 / (float)(Math.Pow(Convert.ToDouble(distance / tuning.DISTANCEFallOffMod), 2));

			entry.Value.HateValues[caster.EntityId] += recovered * tuning.HEALINGHateMod * distanceFactor;
		}
	}

	/// <summary>
	/// Only a target that has died is revived. It rejoins the active list and is healed by percent
	/// of max HP, so 0.5 of 400 is 200. It returns true even if HealEntry applies nothing.
	/// </summary>
	public bool ReviveEntry (CombatEntryComponent target, CombatEntryComponent dealer, float percent)
	{
		bool isValid = false;
		if (target.HasDied)
		{
			isValid = true;
			if (target.IsHero)
			{
				ActiveHeroes.Add(target.EntityId);
			}
			else
			{
				ActiveUnits.Add(target.EntityId);
			}
			int maxHealth = (int)ServiceLocator.CombatManager.GetEntryMaxHp(target.EntityId);
			int healAmount = (int)(percent * maxHealth);
			HealEntry(target, dealer, healAmount);
		}
		return isValid;
	}

	//-------
	// Kill 
	//-------
	public bool KillEntry (CombatEntryComponent target, CombatEntryComponent dealer)
	{
		// int.MaxValue still passes through ward absorption first. Because it is flagged as an
		// ability hit, the dealer gains no energy, and invincible targets survive.
		return DamageEntry(target, dealer, int.MaxValue, false, true);
	}

	//--------
	// Energy
	//--------
	public bool AddEnergy (CombatEntryComponent target, int amount)
	{
		// Only living commanders that are not ready, not channeling and not energy-blocked accept
		// energy.
		bool isValid = false;
		if (target.IsAlive && target.IsCommander && !target.IsAbilityReady && !target.IsChanneling && !target.IsEnergyChargePrevented)
		{
			isValid = true;
			target.OnAddEnergy(amount);
		}
		return isValid;
	}

	//---------------
	// Status Effects
	//---------------
	public bool AddStatusEffect (string entityId, CombatEntryComponent caster, TraitComponent trait, CombatActionComponent actionConfig, CombatEventAction resolveAction)
	{
		CombatEntryComponent target = Entries[entityId];
		string statusEffectType = StatusEffect.GetTypeFromAction(resolveAction);

		// A type the target already has is applied again only when the action can stack. Reviving
		// or dead targets are refused.
		if (target.IsAlive && !target.IsReviving && (!target.StatusEffects.ContainsKey(statusEffectType) || resolveAction.CanStack))
		{
			// Cant be interruptied while the ability is active
			if (!target.CanBeInterrupted)
			{
				// While the target cannot be interrupted, only Stun and Sleep are refused, and
				// other types still apply.
				if (statusEffectType == "Stun" || statusEffectType == "Sleep")
				{
					return false;
				}
			}

			target.AddStatusEffect(statusEffectType, StatusEffectLog.Create (resolveAction.Key, caster, target, trait, actionConfig, resolveAction));
			return true;
		}
		return false;
	}

	public bool RemoveStatusEffect (string entityId, CombatEventAction resolveAction)
	{
		// Returns false when the target has no effect of that type.
		string statusEffectType = StatusEffect.GetTypeFromAction(resolveAction);

		bool isValid = false;
		if (Entries[entityId].StatusEffects.ContainsKey(statusEffectType))
		{
			isValid = true;
			Entries[entityId].RemoveStatusEffect(statusEffectType);
		}
		return isValid;
	}

	/// <summary>
	/// Removes every status effect on the target that was cast by a member of another team
	/// </summary>
	/// <returns><c>true</c>, if negative status effects were cleared, <c>false</c> otherwise.</returns>
	/// <param name="entityId">Entity identifier.</param>
	public bool ClearNegativeStatusEffects (string entityId, CombatEventAction resolveAction)
	{
		bool isValid = false;
		// Types are collected first so the dictionary is not modified while it is being
		// enumerated. Effects with a null caster are kept.
		List<string> toRemove = new List<string>();
		foreach (KeyValuePair<string, StatusEffect> entry in Entries[entityId].StatusEffects)
		{
			CombatEntryComponent caster = entry.Value.Caster;
			if (caster != null && caster.Team != this)
			{
				toRemove.Add (entry.Key);
			}
		}
		foreach (string type in toRemove)
		{
			if (Entries[entityId].StatusEffects.ContainsKey(type))
			{
				isValid = true;
				Entries[entityId].RemoveStatusEffect(type);
			}
		}
		return isValid;
	}

	#region Priority Targets

	/// <summary>
	/// Every entry of this team gets the target once, and only entries that changed are flagged to
	/// refresh their targeting.
	/// </summary>
	public void AddPriorityTarget (CombatEntryComponent target)
	{
		foreach (CombatEntryComponent entry in Entries.Values)
		{
			if (!entry.PriorityTargets.Contains(target))
			{
				entry.PriorityTargets.Add(target);
				entry.QueueTargetRefresh = true;
			}
		}
	}

	/// <summary>
	/// Only entries that actually held the target are flagged for refresh.
	/// </summary>
	public void RemovePriorityTarget (CombatEntryComponent target)
	{
		foreach (CombatEntryComponent entry in Entries.Values)
		{
			if (entry.PriorityTargets.Contains(target))
			{
				entry.PriorityTargets.Remove(target);
				entry.QueueTargetRefresh = true;
			}
		}
	}

	#endregion
	
	#region Time Controls

	//---------
	// Pause
	//---------
	public void Pause (bool pauseAnimations = true)
	{
		// Each entry decides what pausing means. pauseAnimations is passed through unchanged.
		foreach (CombatEntryComponent entry in Entries.Values)
		{
			entry.Pause(pauseAnimations);
		}
	}

	//----------
	// SlowMo
	//----------
	public void BulletTime ()
	{
		foreach (CombatEntryComponent entry in Entries.Values)
		{
			entry.BulletTime();
		}
	}

	//--------------
	// Unpause
	//--------------
	public void Resume ()
	{
		foreach (CombatEntryComponent entry in Entries.Values)
		{
			entry.Resume();
		}
	}
	#endregion
	
	#region Abilities and Traits
	/// <summary>
	/// Unknown ids give false instead of throwing.
	/// </summary>
	public bool IsReady (string entityId)
	{
		return Entries.ContainsKey(entityId) && Entries[entityId].IsReady;
	}

	public bool CanFight (string entityId)
	{
		return Entries.ContainsKey(entityId) && Entries[entityId].CanFight;
	}
	#endregion

	/// <summary>
	/// Shifts every child widget's depth by -TOP_LAYER_DEPTH after parenting it under the gameboard
	/// UI root.
	/// </summary>
	public void AddGameboardUI (GameObject go)
	{
		ServiceLocator.GameboardUIRoot.AddChild(go);
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget widget in widgets)
		{
			widget.depth = -PvpMapScene.TOP_LAYER_DEPTH + widget.depth;
		}
	}
	
	/// <summary>
	/// Looks up, in order, the combat player's heroes, the combat player's transient heroes, the
	/// opponent's transient heroes and finally the opponent's heroes. The last lookup throws for an
	/// id found nowhere.
	/// </summary>
	public EntityPersistentData GetHeroData (string entityId)
	{
		if (GameState.CombatPlayer.Heroes.ContainsKey(entityId))
		{
			return GameState.CombatPlayer.Heroes[entityId];
		}
		else if (GameState.CombatPlayer.TransientHeroes.ContainsKey(entityId))
		{
			return GameState.CombatPlayer.TransientHeroes[entityId];
		}
		else if (ServiceLocator.PvpManager.OpponentPlayer.TransientHeroes.ContainsKey(entityId))
		{
			return ServiceLocator.PvpManager.OpponentPlayer.TransientHeroes[entityId];
		}
		return ServiceLocator.PvpManager.OpponentPlayer.Heroes[entityId];
	}
	
	public EntityPersistentData GetCreatureData (string entityId)
	{
		return ServiceLocator.PvpManager.AttackUnitData[entityId];
	}
	
	/// <summary>
	/// Returns the first unit whose template matches, which can be a fixture as well as a creature,
	/// or null when none matches.
	/// </summary>
	public CombatEntryComponent GetCreatureEntry (string entityTemplateId)
	{
		foreach (string creatureId in Units.Keys)
		{
			CombatEntryComponent entry = Entries[creatureId];
			if (entry.EntityTemplateId == entityTemplateId)
			{
				return entry;
			}
		}

		return null;
	}

	public List<string> GetAllIds ()
	{
		return Entries.Keys.ToList();
	}

	/// <summary>
	/// Returns the live list, not a copy, so changes made by a caller change the commanders.
	/// </summary>
	public List<string> GetAbilityHeroIds ()
	{
		return commanderHeroes;
	}
}
