/*
 * Controls one map fixture or hero rig. It wires a tk2dButton on its own GameObject to click
 * handlers, attaches an interaction component for each template component that InteractionRegistry
 * maps, and then fans calls such as refresh, visibility, interactivity and state queries out over
 * that list. Init (buildings) or InitRig (rigs) must run first, because they set the map, button
 * and Interactions list that nearly every other method reads. A click either performs a direct
 * action (harvest, claim, morph) or selects the fixture, which builds a HUD header, a context
 * button grid and a board label; DestroyContextMenuUI and CancelInteraction tear these down.
 * Persisted data is read live through FixtureData, and visual states swap sprites, particles and
 * tweens taken from the template's AssetComponent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InteractionController : MonoBehaviour
{
	/// <summary>
	/// SetEnabled(false) applies this tint to the fixture sprite and footprint; SetEnabled(true)
	/// resets both to white.
	/// </summary>
	public static Color DISABLED_COLOR = new Color(0.5f, 0.5f, 0.5f, 1f);
	public static Color CAN_PLACE_COLOR = new Color(0.7490196f, 0.9843137f, 0.34117648f, 1f);
	public static Color CANNOT_PLACE_COLOR = new Color(0.75686276f, 0f, 0.011764706f, 1f);
	public const float CONTEXT_BUTTON_DELAY = 0.075f;
	/// <summary>
	/// Key into the Fixtures or Heroes dictionary that FixtureData picks. It is also passed to map
	/// calls such as PlaceHero, ProcessHero, RemoveFixture and ResumeWalk.
	/// </summary>
	public string EntityId;
	/// <summary>
	/// Template name. Most methods look the template up again on each call with this name instead
	/// of holding the template GameObject.
	/// </summary>
	public string EntityTemplateId;
	/// <summary>
	/// Grid coordinates copied from the fixture data in Init, which checks them against the
	/// collision map to decide CanMove. InitRig leaves them unset.
	/// </summary>
	public int XPos;
	public int YPos;
	public GameObject ProductionTimer;
	public GameObject UpgradeTimer;
	public GameObject Footprint;
	/// <summary>
	/// Board-space name and level label. It is null while not shown, and
	/// UpdateGameboardBuildingDescription returns early in that case.
	/// </summary>
	protected GameObject HeaderLabel;
	/// <summary>
	/// HUD-layer header. ShowHudBuildingDescription builds its text only when this is null, so it
	/// must be destroyed and nulled before the text can change.
	/// </summary>
	protected GameObject ContextHeaderLabel;
	/// <summary>
	/// Root of the context button grid. Non-null means the menu is open; OnClick and OnMapRigClick
	/// use this to choose between opening the menu and deselecting.
	/// </summary>
	public GameObject ContextButtonMenu;
	/// <summary>
	/// Arrow created by SetHighlightState(true). Whether it is present decides, in OnClick, between
	/// clearing the map highlight and reporting a spotlight milestone.
	/// </summary>
	public GameObject HighLightArrow;
	public GameObject PlacementButtonMenu;
	/// <summary>
	/// Effect loaded ahead of time by QueueFX. It stays inactive under this object until PlayFX
	/// activates it and drops the reference.
	/// </summary>
	public GameObject QueuedFX;
	/// <summary>
	/// Last state given to SetVisualState. It is recorded even before the fixture is loaded, so
	/// ForceRefreshVisualState can apply it later.
	/// </summary>
	public string VisualState;
	/// <summary>
	/// Particle object for the current visual state. SetVisualState destroys and replaces it on
	/// every state change.
	/// </summary>
	public GameObject VisualStatePFX;
	/// <summary>
	/// Interactions added by Init or InitRig. Every fan-out loop walks them in insertion order; for
	/// buildings that is the order of the template's components.
	/// </summary>
	protected List<BaseInteraction> Interactions;
	public MapScene map;
	/// <summary>
	/// Set by SetOnlyInteractive. When this fixture is clicked, OnClick re-enables all map
	/// interactions; the flag itself is not cleared there.
	/// </summary>
	protected bool isOnlyInteractive;
	public bool isRig;
	/// <summary>
	/// When true, data comes from ViewMap/ViewPlayer, Init attaches only GuildManagementInteraction
	/// and InfoInteraction, CanMove is false and IsUnlockedButNotUpgradeable returns false.
	/// </summary>
	public bool isReadOnly;
	public bool isDefense;
	public bool isGatehouse;
	/// <summary>
	/// SetVisualState does nothing beyond recording the state until this is true.
	/// </summary>
	public bool isFixtureLoaded;
	/// <summary>
	/// Sprite id of the footprint captured in Init, so RestoreFootprint can undo later sprite
	/// changes.
	/// </summary>
	protected int footprintSpriteId;
	/// <summary>
	/// True from PlayFX until OnEndPlayingFx runs or the effect fails to load. While it is true,
	/// QueueFX does not destroy the effect already queued.
	/// </summary>
	public bool playingFx;
	private double lastUpdateTime;
	/// <summary>
	/// Name of the last queued effect; QueueFX ignores a repeat request for the same name.
	/// </summary>
	protected string queuedFXName;
	/// <summary>
	/// Interaction type name with "Interaction" removed, e.g. "Upgrade" for UpgradeInteraction. The
	/// matching context button gets a spotlight arrow the next time the menu is built, and this
	/// value is then cleared.
	/// </summary>
	protected string dockHighlight;

	/// <summary>
	/// Shared by click routing, sprite swaps and enable state. Init reuses an existing tk2dButton;
	/// InitRig always adds a new one.
	/// </summary>
	public tk2dButton button
	{
		get;
		protected set;
	}

	public bool CanMove
	{
		get;
		protected set;
	}

	public InteractionController()
	{
		// dockHighlight starts as an empty string rather than null, the same value that
		// SetHighlightState and ShowContextMenuButtons reset it to.
		this.lastUpdateTime = double.MaxValue;
		this.dockHighlight = string.Empty;
	}

	/// <summary>
	/// Sets up a placed building; footprint may be null. The steps depend on each other: map must
	/// be set before storage registration, and the Interactions list must be built and initialised
	/// before RefreshChildInteractions runs.
	/// </summary>
	public void Init(EntityPersistentData data, GameObject footprint, bool isReadOnly)
	{
		this.EntityId = data.EntityId;
		this.XPos = data.Fixture.XPos;
		this.YPos = data.Fixture.YPos;
		this.EntityTemplateId = data.EntityTemplateId;
		this.isReadOnly = isReadOnly;
		// Null when the active scene is not a MapScene; later calls through map assume it is set.
		this.map = (ServiceLocator.SceneManager.GetActiveScene() as MapScene);
		this.Footprint = footprint;
		if (footprint != null)
		{
			this.footprintSpriteId = footprint.GetComponent<tk2dSprite>().spriteId;
		}
		if (!base.gameObject.HasComponent<tk2dButton>())
		{
			this.button = base.gameObject.AddComponent<tk2dButton>();
		}
		else
		{
			this.button = base.gameObject.GetComponent<tk2dButton>();
		}
		this.button.targetObject = base.gameObject;
		// The button delivers clicks by message name to OnClick on this same GameObject;
		// CloseContextMenu restores this name.
		this.button.messageName = "OnClick";
		this.button.viewCamera = ServiceLocator.GameboardCamera.GetComponent<Camera>();
		this.button.targetScale = 1f;
		this.button.pressedWaitTime = 0f;
		tk2dSprite component = base.gameObject.GetComponent<tk2dSprite>();
		if (component == null)
		{
			GameLog.warn("Busted asset on " + this.EntityTemplateId);
		}
		if (component == null)
		{
			GameLog.warn("Sprite is null for " + this.EntityTemplateId);
		}
		// All three button states use the sprite that is current now, so pressing does not swap
		// the image. SetSprite keeps them in step when the visual state changes.
		if (component != null)
		{
			this.button.buttonDownSprite = component.CurrentSprite.name;
			this.button.buttonPressedSprite = component.CurrentSprite.name;
			this.button.buttonUpSprite = component.CurrentSprite.name;
		}
		this.Interactions = new List<BaseInteraction>();
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
		BaseComponent[] components = entityTemplateByName.GetComponents<BaseComponent>();
		for (int i = 0; i < components.Length; i++)
		{
			BaseComponent baseComponent = components[i];
			// Each template component type maps to an interaction type. Components with no
			// mapping, or with a mapping that is not a BaseInteraction, add nothing.
			Type interaction = InteractionRegistry.GetInteraction(((object)baseComponent).GetType());
			if (interaction != null)
			{
				if (typeof(BaseInteraction).IsAssignableFrom(interaction))
				{
					// Read-only fixtures keep only the guild-management and info interactions.
					if (!isReadOnly || interaction == typeof(GuildManagementInteraction) || interaction == typeof(InfoInteraction))
					{
						// With an inactive event state only EventStateInteraction is added.
						// Combined with the read-only rule, a read-only fixture with an inactive
						// event state gets no interactions at all.
						if (!data.HasInactiveEventState() || interaction == typeof(EventStateInteraction))
						{
							Component item = this.gameObject.AddComponent(interaction);
							this.Interactions.Add(item as BaseInteraction);
						}
					}
				}
			}
		}
		// Each interaction is initialised with this controller only after the whole list has been
		// built.
		using (List<BaseInteraction>.Enumerator enumerator2 = this.Interactions.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				BaseInteraction current = enumerator2.Current;
				current.Init(this);
			}
		}
		// Vault templates register as storage for their resource and resync at once. Because each
		// check compares Inherits for equality with a different name, a template matches at most
		// one of the three.
		if (entityTemplateByName.GetComponent<JuiceboxGameObjectComponent>().Inherits == "e_building_coinvault_base")
		{
			this.map.RegisterStorageFixture("e_resource_coin", this);
			this.map.SyncStorageFixtures();
		}
		if (entityTemplateByName.GetComponent<JuiceboxGameObjectComponent>().Inherits == "e_building_upgradematerialvault_base")
		{
			this.map.RegisterStorageFixture("e_resource_upgradematerials", this);
			this.map.SyncStorageFixtures();
		}
		if (entityTemplateByName.GetComponent<JuiceboxGameObjectComponent>().Inherits == "e_building_foodcapacity_base")
		{
			this.map.RegisterStorageFixture("e_resource_food", this);
			this.map.SyncStorageFixtures();
		}
		if (this.isReadOnly)
		{
			this.CanMove = false;
		}
		else
		{
			// Movable only when the collision map has an entry at (XPos, YPos). Templates with
			// StatisticsComponent or PvpUnitComponent are never movable, are marked isDefense, and
			// are also marked isGatehouse when they inherit the gatehouse base.
			this.CanMove = (GameState.Map.CollisionMap.ContainsKey(this.XPos) && GameState.Map.CollisionMap[this.XPos].ContainsKey(this.YPos));
			if (entityTemplateByName.HasComponent<StatisticsComponent>() || entityTemplateByName.HasComponent<PvpUnitComponent>())
			{
				this.CanMove = false;
				this.isDefense = true;
				this.isGatehouse = entityTemplateByName.Inherits("e_building_gatehouse_base");
			}
		}
		this.RefreshChildInteractions();
		this.lastUpdateTime = ServiceLocator.time.clientAbsoluteTimeInSeconds;
	}

	/// <summary>
	/// Deselects right away. After 0.2 s it spawns a self-destroying lightning effect offset from
	/// the position captured before the delay and plays a sound; 0.1 s after that,
	/// RemoveFixtureFromBoard takes the entity off the map. The position is captured first so the
	/// effect lands where the fixture stood.
	/// </summary>
	public void DestroyFixture()
	{
		MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		mapScene.DeselectActiveFixture(true);
		Vector3 location = base.transform.position;
		this.SetTimeout(0.2f, delegate
		{
			GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/UIAnims/GroundClearLightningGrey");
			gameObject.AddComponent<ParticleSystemAutoDestruct>();
			ServiceLocator.GameboardUIRoot.AddChild(gameObject);
			gameObject.transform.position = location + new Vector3(-25f, -200f, -1f);
			this.SetTimeout(0.1f, new TimeoutHandler(this.RemoveFixtureFromBoard));
			ServiceLocator.SoundManager.PlayClip("GM_rock_destroy_01");
		});
	}

	public void RemoveFixtureFromBoard()
	{
		MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		mapScene.DeselectActiveFixture(true);
		mapScene.RemoveFixture(this.EntityId);
	}

	/// <summary>
	/// Reads the live record on each access. Read-only fixtures use ViewPlayer/ViewMap, others use
	/// Player/Map, and rigs are looked up in Heroes instead of Fixtures.
	/// </summary>
	public EntityPersistentData FixtureData
	{
		get
		{
			if (this.isReadOnly)
			{
				if (this.isRig)
				{
					return GameState.ViewPlayer.Heroes[this.EntityId];
				}
				return GameState.ViewMap.Fixtures[this.EntityId];
			}
			else
			{
				if (this.isRig)
				{
					return GameState.Player.Heroes[this.EntityId];
				}
				return GameState.Map.Fixtures[this.EntityId];
			}
		}
	}

	/// <summary>
	/// Hides and then re-shows each interaction so each redoes its visible setup, then repositions
	/// the board label.
	/// </summary>
	public void ToggleVisibility()
	{
		using (List<BaseInteraction>.Enumerator enumerator = this.Interactions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BaseInteraction current = enumerator.Current;
				current.SetInteractionVisible(false);
				current.SetInteractionVisible(true);
			}
		}
		this.UpdateGameboardBuildingDescription();
	}

	/// <summary>
	/// Only stores the name; ShowContextMenuButtons consumes it when the menu is next built.
	/// </summary>
	public void QueueDockHighlight(string highlight)
	{
		GameLog.SessionLog("Queueing Dock Highlight " + highlight);
		this.dockHighlight = highlight;
	}

	/// <summary>
	/// Rigs get a fixed-size BoxCollider, a new button routed to OnMapRigClick, and exactly
	/// RigInteraction then AnimateInteraction. Unlike Init, no sprite states are copied to the
	/// button and no footprint is kept.
	/// </summary>
	public void InitRig(EntityPersistentData data, bool isReadOnly)
	{
		this.EntityId = data.EntityId;
		this.EntityTemplateId = data.EntityTemplateId;
		this.isRig = true;
		this.isReadOnly = isReadOnly;
		this.CanMove = false;
		this.map = (ServiceLocator.SceneManager.GetActiveScene() as MapScene);
		BoxCollider boxCollider = base.gameObject.AddComponent<BoxCollider>();
		boxCollider.size = new Vector3(135f, 200f, 0f);
		this.button = base.gameObject.AddComponent<tk2dButton>();
		this.button.targetObject = base.gameObject;
		this.button.viewCamera = ServiceLocator.GameboardCamera.GetComponent<Camera>();
		this.button.messageName = "OnMapRigClick";
		this.Interactions = new List<BaseInteraction>();
		Component component = base.gameObject.AddComponent<RigInteraction>();
		if (component != null && component is BaseInteraction)
		{
			this.Interactions.Add(component as BaseInteraction);
		}
		Component component2 = base.gameObject.AddComponent<AnimateInteraction>();
		if (component2 != null && component2 is BaseInteraction)
		{
			this.Interactions.Add(component2 as BaseInteraction);
		}
		using (List<BaseInteraction>.Enumerator enumerator = this.Interactions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BaseInteraction current = enumerator.Current;
				current.Init(this);
			}
		}
		this.RefreshChildInteractions();
		this.lastUpdateTime = ServiceLocator.time.clientAbsoluteTimeInSeconds;
	}

	public GameObject EntityTemplate
	{
		get
		{
			return ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
		}
	}

	/// <summary>
	/// True only when the template has an UpgradeComponent with "Locked" requirements that
	/// currently fail; without an UpgradeComponent the fixture is never locked. OnClick ignores
	/// clicks on locked fixtures.
	/// </summary>
	public bool IsLocked()
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
		UpgradeComponent component = entityTemplateByName.GetComponent<UpgradeComponent>();
		return component != null && component.UpgradeRequirements.HasRequirements("Locked") && !component.UpgradeRequirements.Check("Locked").Success;
	}

	/// <summary>
	/// True when the "Locked" requirements exist and pass, the "Upgrade" requirements fail, and no
	/// "Upgrade" consume delta is positive. For example, deltas {coin: 500} give false, while
	/// {coin: 0} or an empty map give true. OnClick shows the upgrade message for this case instead
	/// of opening the menu.
	/// </summary>
	public bool IsUnlockedButNotUpgradeable()
	{
		if (this.isReadOnly)
		{
			return false;
		}
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
		UpgradeComponent component = entityTemplateByName.GetComponent<UpgradeComponent>();
		bool result = false;
		bool flag = component != null && component.UpgradeRequirements.HasRequirements("Locked") && component.UpgradeRequirements.Check("Locked").Success && !component.UpgradeRequirements.Check("Upgrade").Success;
		if (flag)
		{
			Dictionary<string, int> consumeDeltas = component.UpgradeRequirements.GetConsumeDeltas("Upgrade", null);
			bool flag2 = false;
			using (Dictionary<string, int>.Enumerator enumerator = consumeDeltas.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, int> current = enumerator.Current;
					if (current.Value > 0)
					{
						flag2 = true;
						break;
					}
				}
			}
			if (flag2)
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Calls the button's press-up handler directly; OnClick ends with this on the paths that do
	/// not return early.
	/// </summary>
	public void TryPressTween()
	{
		if (this.button != null)
		{
			this.button.OnPressUp(this.button);
		}
	}

	public bool IsUpgrading()
	{
		// False when the fixture has no upgrade data.
		return this.FixtureData.Upgrade != null && this.FixtureData.Upgrade.IsUpgrading();
	}

	public bool IsProducing()
	{
		return base.gameObject.HasComponent<CauldronInteraction>() && base.gameObject.GetComponent<CauldronInteraction>().IsProducing();
	}

	public bool IsRecruiting()
	{
		return base.gameObject.HasComponent<RecruitmentInteraction>() && base.gameObject.GetComponent<RecruitmentInteraction>().isRecruiting();
	}

	public bool IsProcessing()
	{
		return base.gameObject.HasComponent<ProcessingInteraction>() && base.gameObject.GetComponent<ProcessingInteraction>().isProcessing();
	}

	public bool IsFinishedRecruiting()
	{
		return base.gameObject.HasComponent<RecruitmentInteraction>() && base.gameObject.GetComponent<RecruitmentInteraction>().isFinishedRecruiting();
	}

	public bool IsFinishedProcesssing()
	{
		return base.gameObject.HasComponent<ProcessingInteraction>() && base.gameObject.GetComponent<ProcessingInteraction>().isFinishedProcessing();
	}

	/// <summary>
	/// Once a DefensiveInteraction is present, the result depends only on the global PvpManager
	/// state and not on this fixture.
	/// </summary>
	public bool IsDefending()
	{
		return base.gameObject.HasComponent<DefensiveInteraction>() && ServiceLocator.PvpManager.IsDefending();
	}

	public bool IsPvpCrafting()
	{
		return base.gameObject.HasComponent<PvpCraftingInteraction>() && base.gameObject.GetComponent<PvpCraftingInteraction>().isCrafting();
	}

	public bool IsResearching()
	{
		return base.gameObject.HasComponent<ResearchContainerInteraction>() && base.gameObject.GetComponent<ResearchContainerInteraction>().isResearching();
	}

	public string GetUpgradeFailureText()
	{
		if (this.IsResearching())
		{
			return JB.Loc("upgrade_error_researching");
		}
		return JB.Loc("upgrade_error");
	}

	/// <summary>
	/// Upgrade is blocked while recruiting or processing is running or finished and unclaimed,
	/// while any interaction is in limbo, or while researching.
	/// </summary>
	public bool CanUpgrade()
	{
		return !this.IsRecruiting() && !this.IsProcessing() && !this.IsFinishedRecruiting() && !this.IsFinishedProcesssing() && !this.IsLimboState() && !this.IsResearching();
	}

	/// <summary>
	/// True as soon as any interaction reports an active progress bar; false when the list is
	/// empty.
	/// </summary>
	public bool IsProgressBarActive()
	{
		using (List<BaseInteraction>.Enumerator enumerator = this.Interactions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BaseInteraction current = enumerator.Current;
				if (current.IsProgressBarActive())
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool IsLimboState()
	{
		using (List<BaseInteraction>.Enumerator enumerator = this.Interactions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BaseInteraction current = enumerator.Current;
				if (current.IsLimboState())
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Starts at this object's position and takes the interaction position with the greatest y,
	/// keeping the earlier one on ties. Example: own y 100 and interaction y values 150 and 120
	/// give 150.
	/// </summary>
	public Vector3 GetDescriptionPosition()
	{
		Vector3 position = base.transform.position;
		using (List<BaseInteraction>.Enumerator enumerator = this.Interactions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BaseInteraction current = enumerator.Current;
				Vector3 descriptionPosition = current.GetDescriptionPosition();
				if (descriptionPosition.y > position.y)
				{
					position = descriptionPosition;
				}
			}
		}
		return position;
	}

	public bool IsFixtureSelected()
	{
		return this.map.SelectedFixture == base.gameObject;
	}

	/// <summary>
	/// Parents the object under the board UI root and adds the negated z of this fixture to every
	/// widget depth, truncated to int. Example: z = -30.7 adds 30, so fixtures nearer the camera
	/// draw their UI on top.
	/// </summary>
	public void AddGameboardUI(GameObject go)
	{
		ServiceLocator.GameboardUIRoot.AddChild(go);
		UIWidget[] componentsInChildren = go.GetComponentsInChildren<UIWidget>();
		UIWidget[] array = componentsInChildren;
		for (int i = 0; i < array.Length; i++)
		{
			UIWidget uIWidget = array[i];
			uIWidget.depth += (int)(base.transform.position.z * -1f);
		}
	}

	public void Harvest()
	{
		if (base.gameObject.HasComponent<HarvestInteraction>())
		{
			base.GetComponent<HarvestInteraction>().Harvest();
		}
	}

	/// <summary>
	/// Toggle for rigs: with no menu open it notifies RigComponent, deselects others without
	/// clearing and opens the menu; otherwise it deselects fully.
	/// </summary>
	public void OnMapRigClick()
	{
		if (this.ContextButtonMenu == null)
		{
			base.GetComponent<RigComponent>().OnRigClick();
			ServiceLocator.SoundManager.ButtonClick();
			this.map.DeselectActiveFixture(false);
			this.ShowContextMenu();
		}
		else
		{
			this.map.DeselectActiveFixture(true);
		}
	}

	/// <summary>
	/// Turns a rush display into a centred "free" label with its icon hidden.
	/// </summary>
	public void SetupFreeRushIcon(GameObject go)
	{
		RushDisplay component = go.GetComponent<RushDisplay>();
		component.Text.text = JB.Loc("free_label");
		component.Text.alignment = NGUIText.Alignment.Center;
		component.Text.fontSize = 18;
		component.Text.gameObject.transform.setLocalX(-1f);
		component.Icon.SetActive(false);
	}

	public void OnClick()
	{
		// Clicks are ignored during placement, while the button is disabled, or while the fixture
		// is locked.
		if (this.map.IsPlacementState() || (this.button != null && !this.button.enabled) || this.IsLocked())
		{
			return;
		}
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
		// Buy states swallow the click, and the hero placement and processing states hand this
		// entity id to the map instead of selecting.
		if (this.map.State == MapScene.MapState.BuyMovement || this.map.State == MapScene.MapState.BuyPlacement)
		{
			return;
		}
		if (this.map.State == MapScene.MapState.HeroPlacement)
		{
			this.map.PlaceHero(this.EntityId);
			return;
		}
		if (this.map.State == MapScene.MapState.HeroProcessing)
		{
			this.map.ProcessHero(this.EntityId);
			return;
		}
		if (this.isOnlyInteractive)
		{
			this.map.EnableAllInteractions();
		}
		// Without an arrow the map highlight is cleared. With an arrow the milestone is reported
		// and the arrow removed while dockHighlight is kept, so the menu can still mark its
		// button.
		if (this.HighLightArrow == null)
		{
			this.map.ClearHighlightedFixture();
		}
		else
		{
			JB.SpotlightFixtureMilestone(this.EntityTemplateId);
			this.SetHighlightState(false, false, true);
		}
		// The first matching branch wins, which sets the priority: passive harvest, morph, ready
		// harvest, cauldron claim, finished recruit, finished processing, unlocked but not
		// upgradeable, then the menu toggle. Only the passive-harvest, processing-claim and
		// menu-open paths reach TryPressTween.
		if (base.gameObject.HasComponent<HarvestInteraction>() && base.gameObject.GetComponent<HarvestInteraction>().IsPassiveHarvest())
		{
			this.Harvest();
			this.map.DeselectActiveFixture(true);
			this.SetHighlightState(false, true, false);
			ServiceLocator.SoundManager.ButtonClick();
		}
		else if (base.gameObject.HasComponent<MorphableBuildingInteraction>())
		{
			base.gameObject.GetComponent<MorphableBuildingInteraction>().ShowMorphTreatment();
			this.map.DeselectActiveFixture(true);
			this.SetHighlightState(false, true, false);
			return;
		}
		else if (base.gameObject.HasComponent<HarvestInteraction>() && base.gameObject.GetComponent<HarvestInteraction>().CanHarvest(true))
		{
			this.Harvest();
			this.map.DeselectActiveFixture(true);
			this.SetHighlightState(false, true, false);
			return;
		}
		else if (base.gameObject.HasComponent<CauldronInteraction>() && base.gameObject.GetComponent<CauldronInteraction>().CanClaimProduction())
		{
			base.GetComponent<CauldronInteraction>().ClaimCauldron();
			this.SetHighlightState(false, true, false);
			return;
		}
		else if (base.gameObject.HasComponent<RecruitmentInteraction>() && base.gameObject.GetComponent<RecruitmentInteraction>().isFinishedRecruiting())
		{
			ServiceLocator.UIHookManager.TryTimerCompleteSkip(this.EntityTemplateId);
			this.map.DeselectActiveFixture(true);
			ServiceLocator.RecruitmentManager.ClaimRecruit(this, this.EntityId);
			return;
		}
		else if (base.gameObject.HasComponent<ProcessingInteraction>() && base.gameObject.GetComponent<ProcessingInteraction>().isFinishedProcessing())
		{
			ServiceLocator.UIHookManager.TryTimerCompleteSkip(this.EntityTemplateId);
			this.map.DeselectActiveFixture(true);
			ServiceLocator.RecruitmentManager.ClaimProcessedHero(this, this.EntityId, false);
			this.SetHighlightState(false, true, false);
		}
		else if (this.IsUnlockedButNotUpgradeable())
		{
			RequirementCollection upgradeRequirements = entityTemplateByName.GetComponent<UpgradeComponent>().UpgradeRequirements;
			ServiceLocator.UIManager.ShowFlyupText(upgradeRequirements.GetLocalizedMessage("Upgrade"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
			return;
		}
		else
		{
			// A menu that is already open closes on a second click; otherwise this fixture is
			// selected and its menu shown.
			if (this.ContextButtonMenu == null)
			{
				this.map.PlayClickSound(base.gameObject, false);
				this.map.DeselectActiveFixture(false);
				this.SetHighlightState(false, true, false);
				this.ShowContextMenu();
				this.PulseUIElementsOnTap();
				this.map.AnimateMovementArrows();
			}
			else
			{
				this.map.DeselectActiveFixture(true);
				return;
			}
		}
		this.TryPressTween();
	}

	/// <summary>
	/// Skips interactions whose Controller is null, the same guard used by the refresh, visibility
	/// and move-state loops.
	/// </summary>
	public void PulseUIElementsOnTap()
	{
		foreach (BaseInteraction current in this.Interactions)
		{
			if (current.Controller != null)
			{
				current.PulseUIElementsOnTap();
			}
		}
	}

	/// <summary>
	/// Activating places a new arrow above the sprite by half the renderer height plus 100, with z
	/// chosen so that world z ends at -4500 whatever this object's z is. Deactivating acts only if
	/// an arrow exists: it destroys it, clears dockHighlight unless asked to preserve it, stops the
	/// pulse and re-enables touch on the map.
	/// </summary>
	public void SetHighlightState(bool active, bool showArrow = true, bool preserveDockHighlight = false)
	{
		if (active)
		{
			this.HighLightArrow = ServiceLocator.ResourceCache.FetchPrefabFromDisk("FixtureSelectArrow");
			this.AddGameboardUI(this.HighLightArrow);
			this.HighLightArrow.transform.position = base.transform.position + new Vector3(0f, this.gameObject.GetComponent<Renderer>().bounds.size.y / 2f + 100f, -base.transform.position.z - 4500f);
			this.HighLightArrow.SetActive(showArrow);
			this.EnableAlphaHighlight(true);
		}
		else if (this.HighLightArrow != null)
		{
			UnityEngine.Object.Destroy(this.HighLightArrow);
			if (!preserveDockHighlight)
			{
				this.dockHighlight = string.Empty;
			}
			this.HighLightArrow = null;
			this.EnableAlphaHighlight(false);
			this.map.EnableAllTouchInteractions();
		}
	}

	/// <summary>
	/// The HUD header and buttons appear only when no popup is open, but the fixture is always
	/// selected and gets its board label.
	/// </summary>
	public void ShowContextMenu()
	{
		if (ServiceLocator.UIManager.CurrentPopup == null)
		{
			this.ShowHudBuildingDescription();
			this.ShowContextMenuButtons();
		}
		this.SetSelected();
		this.ShowGameBoardBuildingDescription();
	}

	public void ShowGameBoardBuildingDescription()
	{
		if (this.HeaderLabel == null)
		{
			// The label is created once, and later calls only update its text and position.
			this.HeaderLabel = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuBuildingHeader");
			this.AddGameboardUI(this.HeaderLabel);
			TweenUtil.FadeIn(this.HeaderLabel, 0.25f, 0f, null);
		}
		this.UpdateGameboardBuildingDescription();
	}

	/// <summary>
	/// Fades over 0.25 s and destroys after the same delay. The field is nulled at once, so a new
	/// label can be created while the old one fades.
	/// </summary>
	public void DestroyGameBoardBuildingDescription()
	{
		if (this.HeaderLabel != null)
		{
			TweenUtil.FadeOut(this.HeaderLabel, 0.25f, 0f, null);
			UnityEngine.Object.Destroy(this.HeaderLabel, 0.25f);
		}
		this.HeaderLabel = null;
	}

	/// <summary>
	/// Order of precedence: a global-buff name, then the class-and-name label for rigs that have
	/// stats, then the localized template title.
	/// </summary>
	public string GetName()
	{
		string result = string.Empty;
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
		GlobalBuffComponent component = entityTemplateByName.GetComponent<GlobalBuffComponent>();
		if (component != null)
		{
			result = GlobalBuffComponent.DeriveBuildingName(this.EntityTemplateId);
		}
		else if (this.isRig && this.FixtureData.Stats != null)
		{
			result = this.FixtureData.GetClassAndNameLabel();
		}
		else
		{
			result = JB.Loc(this.EntityTemplateId + "_title", "Buildings");
		}
		return result;
	}

	public void UpdateGameboardBuildingDescription()
	{
		if (this.HeaderLabel == null)
		{
			return;
		}
		Vector3 descriptionPosition = this.GetDescriptionPosition();
		// z becomes -4000 minus this object's z; for example own z -20 gives -3980.
		descriptionPosition.z = -4000f - base.transform.position.z;
		this.HeaderLabel.transform.position = descriptionPosition;
		string text = this.GetName();
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
		bool flag = true;
		if (entityTemplateByName != null && entityTemplateByName.GetComponent<InfoComponent>() != null && entityTemplateByName.GetComponent<InfoComponent>().IgnoreLevelInKeys)
		{
			flag = false;
		}
		this.HeaderLabel.GetComponent<UILabel>().text = text;
		// Templates whose InfoComponent sets IgnoreLevelInKeys show the name alone. Buildings with
		// upgrade data show at least level 1, and rigs show the level computed from their XP by
		// the growth curve.
		if (flag)
		{
			if (this.FixtureData.Upgrade != null)
			{
				UILabel label = this.HeaderLabel.GetComponent<UILabel>();
				label.text = label.text + "\n" + JB.LocWithParams("level_label", Hash.Create(new object[]
				{
					"level",
					Math.Max(1, this.FixtureData.Upgrade.UpgradeLevel).ToString()
				}));
			}
			else if (this.isRig)
			{
				int xp = (int)this.FixtureData.Stats.XP;
				int currentHeroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(xp);
				UILabel label = this.HeaderLabel.GetComponent<UILabel>();
				label.text = label.text + "\n" + JB.LocWithParams("level_label", Hash.Create(new object[]
				{
					"level",
					currentHeroLevel.ToString()
				}));
			}
		}
	}

	/// <summary>
	/// Text and position are set only when the header is created. It is placed at half the active
	/// width (integer division) and 15 units up, or 55 when a safe area is needed.
	/// </summary>
	public void ShowHudBuildingDescription()
	{
		if (this.ContextHeaderLabel == null)
		{
			this.ContextHeaderLabel = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuHeader");
			this.ContextHeaderLabel.layer = GameConstants.HUD_LAYER;
			this.ContextHeaderLabel.GetComponent<UILabel>().fontSize = 22;
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
			bool flag = true;
			if (entityTemplateByName != null && entityTemplateByName.GetComponent<InfoComponent>() != null && entityTemplateByName.GetComponent<InfoComponent>().IgnoreLevelInKeys)
			{
				flag = false;
			}
			GlobalBuffComponent component = entityTemplateByName.GetComponent<GlobalBuffComponent>();
			if (component != null)
			{
				this.ContextHeaderLabel.GetComponent<UILabel>().text = GlobalBuffComponent.DeriveBuildingName(this.EntityTemplateId);
			}
			else if (this.isRig && flag)
			{
				int xp = (int)this.FixtureData.Stats.XP;
				int currentHeroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(xp);
				this.ContextHeaderLabel.GetComponent<UILabel>().text = JB.LocWithParams("context_building_header", Hash.Create(new object[]
				{
					"name",
					this.FixtureData.GetNameLabel(),
					"level",
					currentHeroLevel.ToString()
				}));
			}
			else if (this.FixtureData != null && this.FixtureData.Upgrade != null && flag)
			{
				this.ContextHeaderLabel.GetComponent<UILabel>().text = JB.LocWithParams("context_building_header", Hash.Create(new object[]
				{
					"name",
					JB.Loc(this.EntityTemplateId + "_title", "Buildings"),
					"level",
					Math.Max(1, this.FixtureData.Upgrade.UpgradeLevel).ToString()
				}));
			}
			else
			{
				this.ContextHeaderLabel.GetComponent<UILabel>().text = JB.Loc(this.EntityTemplateId + "_title", "Buildings");
			}
			ServiceLocator.UIManager.AddHUDElement(this.ContextHeaderLabel);
			float num = 15f;
			if (GameConstants.NEEDS_SAFE_AREA)
			{
				num += 40f;
			}
			this.ContextHeaderLabel.transform.localPosition = new Vector3((float)(ServiceLocator.UIManager.ActiveWidth / 2), num, 0f);
			TweenUtil.FadeIn(this.ContextHeaderLabel, 0.25f, 0f, null);
		}
	}

	public void DestroyHudBuildingDescription()
	{
		if (this.ContextHeaderLabel != null)
		{
			TweenUtil.FadeOut(this.ContextHeaderLabel, 0.25f, 0f, null);
			UnityEngine.Object.Destroy(this.ContextHeaderLabel, 0.25f);
		}
		this.ContextHeaderLabel = null;
	}

	/// <summary>
	/// Rebuilds the buttons only when the menu is already open, so a closed menu stays closed.
	/// </summary>
	public void RefreshContextMenuButtons()
	{
		if (this.ContextButtonMenu != null)
		{
			this.ShowContextMenuButtons();
		}
	}

	/// <summary>
	/// Rebuilds the grid from scratch. While upgrading, only the info, upgrade, defensive,
	/// training, forge and storefront interactions add buttons.
	/// </summary>
	public void ShowContextMenuButtons()
	{
		if (this.ContextButtonMenu != null)
		{
			this.DestroyContextMenuButtons();
		}
		this.ContextButtonMenu = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuRoot");
		this.ContextButtonMenu.layer = GameConstants.HUD_LAYER;
		this.ContextButtonMenu.GetComponent<UIGrid>().onCustomSort = new Comparison<Transform>(InteractionController.ContextButtonSort);
		List<ContextMenuButton> list = new List<ContextMenuButton>();
		int num = 2;
		using (List<BaseInteraction>.Enumerator enumerator = this.Interactions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BaseInteraction current = enumerator.Current;
				if (!this.IsUpgrading() || (this.IsUpgrading() && (current is InfoInteraction || current is UpgradeInteraction || current is DefensiveInteraction || current is TrainingInteraction || current is ForgeInteraction || current is StoreFrontInteraction)))
				{
					List<ContextMenuButton> contextMenuButtons = current.GetContextMenuButtons();
					if (contextMenuButtons != null)
					{
						foreach (ContextMenuButton current2 in contextMenuButtons)
						{
							if (current2 != null)
							{
								// Buttons start fully transparent, and their TweenAlpha fades them
								// in once the grid is placed.
								current2.GetComponent<UISprite>().alpha = 0f;
								this.ContextButtonMenu.AddChild(current2.gameObject);
								current2.transform.localPosition = Vector3.zero;
								current2.transform.localScale = Vector3.one;
								// The name is "Context" plus the type name without "Interaction";
								// ContextButtonSort uses it to break ties.
								current2.name = "Context" + (current.GetType()).ToString().Replace("Interaction", string.Empty);
								if (current is InfoInteraction || current is RigInteraction)
								{
									current2.Sort = 0;
									current2.GetComponent<TweenPosition>().delay += 0.075f;
									current2.GetComponent<TweenAlpha>().delay += 0.075f;
								}
								else if (current is UpgradeInteraction || current is AnimateInteraction)
								{
									current2.Sort = 1;
									current2.GetComponent<TweenPosition>().delay += 0.15f;
									current2.GetComponent<TweenAlpha>().delay += 0.15f;
								}
								else
								{
									// Other buttons take sort values from 2 upward in list order.
									// num is incremented before the delay is computed, so the
									// first gets sort 2 and an extra delay of 0.225 s, and the
									// next gets sort 3 and 0.3 s.
									current2.Sort = num;
									num++;
									current2.GetComponent<TweenPosition>().delay += 0.075f * (float)num;
									current2.GetComponent<TweenAlpha>().delay += 0.075f * (float)num;
								}
								// Uses the same type-derived name as the button name. The
								// highlight is cleared on first match, so only one button gets the
								// arrow.
								if ((current.GetType()).ToString().Replace("Interaction", string.Empty) == this.dockHighlight)
								{
									this.dockHighlight = string.Empty;
									current2.GetComponent<UIButton>().AttachSpotlightArrow(1, false, 0, 0);
								}
								list.Add(current2);
							}
						}
					}
				}
			}
		}
		ServiceLocator.UIManager.AddHUDElement(this.ContextButtonMenu);
		this.ContextButtonMenu.GetComponent<UIGrid>().cellWidth = 77f;
		// Reposition lays the buttons out 77 units apart. The loop below then copies each button's
		// grid x into its tween endpoints, so buttons slide only vertically into their slots.
		this.ContextButtonMenu.GetComponent<UIGrid>().Reposition();
		foreach (ContextMenuButton current3 in list)
		{
			Vector3 position = current3.gameObject.transform.localPosition;
			Vector3 from = current3.gameObject.GetComponent<TweenPosition>().@from;
			current3.gameObject.GetComponent<TweenPosition>().@from = new Vector3(position.x, from.y, from.z);
			Vector3 to = current3.gameObject.GetComponent<TweenPosition>().to;
			current3.gameObject.GetComponent<TweenPosition>().to = new Vector3(position.x, to.y, to.z);
			current3.transform.localPosition = new Vector3(position.x, from.y, from.z);
			current3.gameObject.GetComponent<TweenPosition>().PlayForward();
			current3.gameObject.GetComponent<TweenAlpha>().PlayForward();
		}
		// Menu sits 50 units up, or 90 when a safe area is needed.
		float num2 = 50f;
		if (GameConstants.NEEDS_SAFE_AREA)
		{
			num2 += 40f;
		}
		this.ContextButtonMenu.transform.localPosition = new Vector3((float)(ServiceLocator.UIManager.ActiveWidth / 2), num2, 0f);
	}

	/// <summary>
	/// The menu is added as a HUD element, not as a child of this object, so it must be destroyed
	/// here along with the controller.
	/// </summary>
	private void OnDestroy()
	{
		if (this.ContextButtonMenu != null)
		{
			UnityEngine.Object.Destroy(this.ContextButtonMenu);
		}
	}

	/// <summary>
	/// Grid order: lower Sort first, then culture-sensitive comparison of the button names.
	/// </summary>
	public static int ContextButtonSort(Transform t1, Transform t2)
	{
		ContextMenuButton component = t1.gameObject.GetComponent<ContextMenuButton>();
		ContextMenuButton component2 = t2.gameObject.GetComponent<ContextMenuButton>();
		if (component.Sort > component2.Sort)
		{
			return 1;
		}
		if (component.Sort < component2.Sort)
		{
			return -1;
		}
		return string.Compare(component.name, component2.name);
	}

	/// <summary>
	/// Closes the open menu and HUD header when movement starts, then lets each interaction update
	/// and repositions the board label.
	/// </summary>
	public void UpdateMoveStateUI()
	{
		if (this.ContextButtonMenu != null)
		{
			this.DestroyContextMenuButtons();
			this.DestroyHudBuildingDescription();
		}
		using (List<BaseInteraction>.Enumerator enumerator = this.Interactions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BaseInteraction current = enumerator.Current;
				if (current.Controller != null)
				{
					current.UpdateMoveState();
				}
			}
		}
		this.UpdateGameboardBuildingDescription();
	}

	public bool IsAnotherBuildingSelected()
	{
		return this.map.SelectedFixture != null && this.map.SelectedFixture != base.gameObject;
	}

	public bool IsSomethingSelected()
	{
		return this.map.SelectedFixture != null;
	}

	/// <summary>
	/// InteractiveHeld removes itself when the button auto-fires, so each subscription handles one
	/// hold. The alpha pulse is skipped in the Move and BuyPlacement states.
	/// </summary>
	public void SetSelected()
	{
		base.gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent += new tk2dButton.ButtonHandlerDelegate(this.InteractiveHeld);
		this.map.SelectFixture(base.gameObject);
		if (this.map.State != MapScene.MapState.Move && this.map.State != MapScene.MapState.BuyPlacement)
		{
			this.EnableAlphaHighlight(true);
		}
	}

	public void ErrorSuppress()
	{
	}

	/// <summary>
	/// Adds a ping-pong TweenColor to the root sprite and to direct children with sprites, but not
	/// deeper descendants. It does nothing if the root has no sprite or already has a tween, so
	/// repeated calls don't stack. Disabling removes the tweens and resets the sprites to white.
	/// </summary>
	public void EnableAlphaHighlight(bool enabled)
	{
		if (enabled && base.gameObject.HasComponent<tk2dSprite>() && !base.gameObject.HasComponent<TweenColor>())
		{
			TweenColor tweenColor = base.gameObject.AddComponent<TweenColor>();
			tweenColor.to = new Color(0.5f, 0.5f, 0.5f, 1f);
			tweenColor.style = UITweener.Style.PingPong;
			foreach (Transform transform in base.transform)
			{
				if (transform.gameObject.HasComponent<tk2dSprite>() && !transform.gameObject.HasComponent<TweenColor>())
				{
					TweenColor tweenColor2 = transform.gameObject.AddComponent<TweenColor>();
					tweenColor2.to = new Color(0.5f, 0.5f, 0.5f, 1f);
					tweenColor2.style = UITweener.Style.PingPong;
					tweenColor2.Play();
				}
			}
			tweenColor.Play();
		}
		else if (!enabled && base.gameObject.HasComponent<tk2dSprite>() && base.gameObject.HasComponent<TweenColor>())
		{
			UnityEngine.Object.Destroy(base.gameObject.GetComponent<TweenColor>());
			base.GetComponent<tk2dSprite>().color = Color.white;
			foreach (Transform transform2 in base.transform)
			{
				if (transform2.gameObject.HasComponent<tk2dSprite>() && transform2.gameObject.HasComponent<TweenColor>())
				{
					UnityEngine.Object.Destroy(transform2.gameObject.GetComponent<TweenColor>());
					transform2.gameObject.GetComponent<tk2dSprite>().color = Color.white;
				}
			}
		}
	}

	public void SetOnlyInteractive()
	{
		this.isOnlyInteractive = true;
		this.SetInteractive(true);
	}

	public void SetInteractive(bool enabled)
	{
		// The Unity object check fails for a missing or destroyed button, and then neither the
		// button nor the interactions change.
		if (this.button)
		{
			this.button.enabled = enabled;
			using (List<BaseInteraction>.Enumerator enumerator = this.Interactions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BaseInteraction current = enumerator.Current;
					current.SetInteractive(enabled);
				}
			}
		}
	}

	/// <summary>
	/// Disabling hides the interactions, stops clicks and tints the sprite and footprint grey;
	/// enabling reverses each step.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		if (!enabled)
		{
			this.SetChildInteractionsVisible(false);
			this.button.enabled = false;
			if (base.gameObject.HasComponent<tk2dSprite>())
			{
				base.gameObject.GetComponent<tk2dSprite>().color = InteractionController.DISABLED_COLOR;
			}
			if (this.Footprint != null)
			{
				this.Footprint.GetComponent<tk2dSprite>().color = InteractionController.DISABLED_COLOR;
			}
		}
		else if (enabled)
		{
			this.SetChildInteractionsVisible(true);
			this.button.enabled = true;
			if (base.gameObject.HasComponent<tk2dSprite>())
			{
				base.gameObject.GetComponent<tk2dSprite>().color = Color.white;
			}
			if (this.Footprint != null)
			{
				this.Footprint.GetComponent<tk2dSprite>().color = Color.white;
			}
		}
	}

	public bool IsEnabled()
	{
		return this.button.enabled;
	}

	public void InteractiveHeld(tk2dButton source)
	{
		base.gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent -= new tk2dButton.ButtonHandlerDelegate(this.InteractiveHeld);
	}

	public void QueueFX(string name)
	{
		// Empty names and repeats of the last queued name are ignored.
		if (string.IsNullOrEmpty(name) || !(this.queuedFXName != name))
			return;

		this.queuedFXName = name;
		// Loading is asynchronous. On arrival the new effect replaces any previously queued one,
		// which is destroyed only when no effect is playing, and it waits inactive on the NGUI
		// layer as a child.
		AssetReady onAssetReady = delegate (GameObject harvestPfx)
		{
			if (harvestPfx != null)
			{
				if (this.QueuedFX != null && !this.playingFx)
				{
					UnityEngine.Object.Destroy(this.QueuedFX);
					this.QueuedFX = null;
				}
				harvestPfx.SetActive(false);
				harvestPfx.SetLayerRecursively(GameConstants.NGUI_LAYER);
				base.gameObject.AddChild(harvestPfx);
				this.QueuedFX = harvestPfx;
			}
		};
		ServiceLocator.ResourceCache.Create(name, base.gameObject, onAssetReady, false);
	}

	/// <summary>
	/// Uses the preloaded effect when there is one, ignoring name. Otherwise it loads name and
	/// plays it on arrival. In both cases playingFx is cleared by the auto-destruct callback, or
	/// right away if loading yields nothing. For collects, the hook manager ends its step or else
	/// skips it.
	/// </summary>
	public void PlayFX(string name, Vector3 position, bool isCollect = false)
	{
		this.playingFx = true;
		if (this.QueuedFX != null)
		{
			ParticleSystemAutoDestruct particleSystemAutoDestruct = this.QueuedFX.AddComponent<ParticleSystemAutoDestruct>();
			particleSystemAutoDestruct.OnCompleteCallback = new TimeoutHandler(this.OnEndPlayingFx);
			this.QueuedFX.transform.localPosition = position;
			this.QueuedFX.SetActive(true);
			this.QueuedFX = null;
			if (isCollect && !ServiceLocator.UIHookManager.TryEndOnCollect(this.EntityTemplateId))
			{
				ServiceLocator.UIHookManager.TryCollectSkip(this.EntityTemplateId);
			}
		}
		else
		{
			AssetReady onAssetReady = delegate (GameObject harvestPfx)
			{
				if (harvestPfx != null)
				{
					ParticleSystemAutoDestruct particleSystemAutoDestruct2 = harvestPfx.AddComponent<ParticleSystemAutoDestruct>();
					particleSystemAutoDestruct2.OnCompleteCallback = new TimeoutHandler(this.OnEndPlayingFx);
					harvestPfx.SetLayerRecursively(GameConstants.NGUI_LAYER);
					base.gameObject.AddChild(harvestPfx);
					harvestPfx.transform.localPosition = position;
					if (isCollect && !ServiceLocator.UIHookManager.TryEndOnCollect(this.EntityTemplateId))
					{
						ServiceLocator.UIHookManager.TryCollectSkip(this.EntityTemplateId);
					}
				}
				else
				{
					this.playingFx = false;
				}
			};
			ServiceLocator.ResourceCache.Create(name, base.gameObject, onAssetReady, false);
		}
	}

	public void OnEndPlayingFx()
	{
		// The auto-destruct callback can fire after this object is gone, hence the Unity null
		// check before touching state.
		if (base.gameObject != null)
		{
			this.playingFx = false;
			this.RefreshChildInteractions();
		}
	}

	/// <summary>
	/// Buildings get back the OnClick message name and drop the held handler; rigs keep their own
	/// routing.
	/// </summary>
	public void CloseContextMenu()
	{
		if (!this.isRig)
		{
			base.gameObject.GetComponent<tk2dButton>().messageName = "OnClick";
			base.gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent -= new tk2dButton.ButtonHandlerDelegate(this.InteractiveHeld);
		}
		this.DestroyContextMenuUI();
	}

	/// <summary>
	/// Reverses every button tween with no delay and destroys the root after the first child's
	/// tween duration, or immediately when there are no buttons. The field is nulled at once, so
	/// the menu counts as closed while it animates out.
	/// </summary>
	public void DestroyContextMenuButtons()
	{
		if (this.ContextButtonMenu != null)
		{
			List<Transform> childList = this.ContextButtonMenu.GetComponent<UIGrid>().GetChildList();
			for (int i = 0; i < childList.Count; i++)
			{
				childList[i].GetComponent<TweenPosition>().delay = 0f;
				childList[i].GetComponent<TweenPosition>().PlayReverse();
				childList[i].GetComponent<TweenAlpha>().delay = 0f;
				childList[i].GetComponent<TweenAlpha>().PlayReverse();
			}
			UnityEngine.Object.Destroy(this.ContextButtonMenu, childList.Count > 0 ? childList[0].GetComponent<TweenPosition>().duration : 0f);
			this.ContextButtonMenu = null;
		}
	}

	public void DestroyContextMenuUI()
	{
		this.DestroyContextMenuButtons();
		this.DestroyHudBuildingDescription();
		this.DestroyGameBoardBuildingDescription();
	}

	/// <summary>
	/// Acts only in Move state and when the map accepts finishing the move there. It shows a dust
	/// effect, restores the footprint, rebuilds the menu and header and reselects the fixture;
	/// otherwise it re-arms the held handler.
	/// </summary>
	public void CancelMoveInteraction()
	{
		if (this.map.State == MapScene.MapState.Move && this.map.FinishMoveState(base.gameObject))
		{
			GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/UIAnims/BuildingPlacementAnims/PlacementDust");
			gameObject.AddComponent<ParticleSystemAutoDestruct>();
			base.gameObject.AddChild(gameObject);
			gameObject.transform.localPosition = new Vector3(0f, -40f, -5f);
			if (this.Footprint != null)
			{
				this.Footprint.SetActive(true);
				this.RestoreFootprint();
			}
			this.ShowContextMenuButtons();
			this.ShowHudBuildingDescription();
			this.SetSelected();
		}
		else
		{
			base.gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent += new tk2dButton.ButtonHandlerDelegate(this.InteractiveHeld);
		}
	}

	public void RefreshChildInteractions()
	{
		foreach (BaseInteraction current in this.Interactions)
		{
			if (current.Controller != null)
			{
				current.RefreshInteraction();
			}
		}
	}

	/// <summary>
	/// The interaction is removed from the list before it is destroyed, so later fan-out loops
	/// never reach the destroyed component.
	/// </summary>
	public void DestroyInteraction(BaseInteraction interaction)
	{
		this.Interactions.Remove(interaction);
		UnityEngine.Object.Destroy(interaction);
	}

	public void SetChildInteractionsVisible(bool visible)
	{
		foreach (BaseInteraction current in this.Interactions)
		{
			if (current.Controller != null)
			{
				current.SetInteractionVisible(visible);
			}
		}
	}

	/// <summary>
	/// Finishes the move state unconditionally, then closes the menu. A rig resumes walking, and
	/// the pulse is stopped before the interactions refresh.
	/// </summary>
	public void CancelInteraction()
	{
		this.map.FinishMoveState(base.gameObject);
		this.map.ClearBuildingHighlights();
		if (this.Footprint != null)
		{
			this.Footprint.SetActive(true);
		}
		this.CloseContextMenu();
		if (this.isRig)
		{
			this.map.MapRigsManager.ResumeWalk(this.EntityId);
		}
		this.EnableAlphaHighlight(false);
		this.RefreshChildInteractions();
	}

	public void EnableFootprint()
	{
		if (this.Footprint != null)
		{
			this.Footprint.SetActive(true);
		}
	}

	public void DisableFootprint()
	{
		if (this.Footprint != null)
		{
			this.Footprint.SetActive(false);
		}
	}

	public void RestoreFootprint()
	{
		if (this.Footprint != null)
		{
			this.Footprint.GetComponent<tk2dSprite>().SetSprite(this.footprintSpriteId);
			this.Footprint.GetComponent<tk2dSprite>().color = Color.white;
		}
	}

	public void ForceRefreshVisualState()
	{
		this.SetVisualState(this.VisualState, true);
	}

	/// <summary>
	/// Setting the same state again is ignored unless forced. The sprite, particle and animation
	/// values for the state come from the template's AssetComponent. When a particle prefab is
	/// given, sprite and animation changes wait for it to load, and any effect that arrived in the
	/// meantime is destroyed again before the new one is stored.
	/// </summary>
	public void SetVisualState(string state, bool force = false)
	{
		if (!force && this.VisualState == state)
		{
			return;
		}
		this.VisualState = state;
		if (!this.isFixtureLoaded)
		{
			return;
		}
		if (this.VisualStatePFX != null)
		{
			UnityEngine.Object.Destroy(this.VisualStatePFX);
		}
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.EntityTemplateId, false);
		AssetComponent ac = entityTemplateByName.GetComponent<AssetComponent>();
		string spriteName = ac.FixtureStates.GetStateValue(state);
		string stateValue = ac.FixtureParticles.GetStateValue(state);
		string animationState = ac.FixtureAnimationStates.GetStateValue(state);
		Callback finishSetVisualState = delegate
		{
			if (!string.IsNullOrEmpty(spriteName))
			{
				this.SetSprite(spriteName);
			}
			if (!string.IsNullOrEmpty(animationState))
			{
				this.SetAnimationState(animationState);
			}
			foreach (AssetStateConfiguration current in ac.FixtureChildStates)
			{
				string stateValue2 = current.GetStateValue(state);
				if (!string.IsNullOrEmpty(stateValue2))
				{
					this.SetChildSprite(current.Name, stateValue2);
				}
			}
		};
		if (!string.IsNullOrEmpty(stateValue))
		{
			ServiceLocator.ResourceCache.Create(stateValue, base.gameObject, delegate (GameObject go)
			{
				if (this.VisualStatePFX != null)
				{
					UnityEngine.Object.Destroy(this.VisualStatePFX);
				}
				this.VisualStatePFX = go;
				base.gameObject.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				finishSetVisualState();
			}, false);
		}
		else
		{
			finishSetVisualState();
		}
	}

	/// <summary>
	/// Keeps all three button sprites equal to the new sprite and refreshes their ids, so pressing
	/// shows this sprite rather than the one copied in Init.
	/// </summary>
	public void SetSprite(string spriteName)
	{
		base.gameObject.GetComponent<tk2dSprite>().SetSprite(spriteName);
		this.button.buttonDownSprite = spriteName;
		this.button.buttonPressedSprite = spriteName;
		this.button.buttonUpSprite = spriteName;
		this.button.UpdateSpriteIds();
	}

	public void SetChildSprite(string childName, string spriteName)
	{
		// Finds a child by name relative to this transform; a missing child is skipped.
		Transform childTransform = base.gameObject.transform.Find(childName);

		if (childTransform != null)
		{
			childTransform.gameObject.GetComponent<tk2dSprite>().SetSprite(spriteName);
		}
	}

	/// <summary>
	/// Only "Play" and "Stop" have an effect, applied to every tweener and particle system that
	/// GetComponentsInChildren returns. Any other value leaves them as they are.
	/// </summary>
	public void SetAnimationState(string state)
	{
		UITweener[] componentsInChildren = base.gameObject.GetComponentsInChildren<UITweener>();
		UITweener[] array = componentsInChildren;
		for (int i = 0; i < array.Length; i++)
		{
			UITweener uITweener = array[i];
			if (state == "Play")
			{
				uITweener.enabled = true;
			}
			else if (state == "Stop")
			{
				uITweener.enabled = false;
			}
		}
		ParticleSystem[] componentsInChildren2 = base.gameObject.GetComponentsInChildren<ParticleSystem>();
		ParticleSystem[] array2 = componentsInChildren2;
		for (int j = 0; j < array2.Length; j++)
		{
			ParticleSystem particleSystem = array2[j];
			if (state == "Play")
			{
				particleSystem.Play();
			}
			else if (state == "Stop")
			{
				particleSystem.Stop();
			}
		}
	}
}
