/*
 * Sets up one quest node inside a quest details popup. Init stores the quest template id and the
 * parent popup, hides every task row and looks up the quest's QuestComponent. It then shows a
 * campaign or a plain quest layout. A campaign quest whose "Locked" check fails shows only a
 * locked or completed marker. Every other case goes through SetupHeaders, which fills the header
 * texts and places HeaderRoot and FooterPointer vertically, based on localization keys and the
 * first task requirement. GetCombatPower totals the defenders' power for those headers, and
 * SetupTask fills task rows by index.
 */
using System.Collections.Generic;


public class QuestMapNode: UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject DescriptionRoot;
	public UnityEngine.GameObject HeaderRoot;
	public UnityEngine.GameObject SubHeader1Root;
	public UnityEngine.GameObject SubHeader2Root;
	public UnityEngine.GameObject TaskRoot;
	public UnityEngine.GameObject CampaignRoot;
	public UnityEngine.GameObject QuestRoot;
	public UnityEngine.GameObject LockedNodeRoot;
	public UnityEngine.GameObject CompleteNodeRoot;
	public UnityEngine.GameObject ActiveCampaignNodeRoot;
	public UILabel HeaderLabel;
	public UILabel SubHeader1Label;
	public UILabel SubHeader2Label;
	public UnityEngine.GameObject FoodCostRootGO;
	public UnityEngine.GameObject FootCostIcon;
	public UILabel FoodCostLabel;
	public UILabel FoodCostTitleLabel;
	public UISprite[] CheckSprites;
	public UISprite[] XSprites;
	public UISprite FooterPointer;
	public UILabel[] TaskLabels;
	public UnityEngine.GameObject[] TaskContainers;
	/// <summary>
	/// Set by Init; questEtId and questComponent must be set before SetupHeaders runs, since it
	/// reads both.
	/// </summary>
	protected QuestDetailsPopup Parent;
	protected UnityEngine.GameObject IconRoot;
	protected QuestComponent questComponent;
	protected string questEtId;
	/// <summary>
	/// Local Y values for HeaderRoot: TOP_ROOT leaves room for a power line above the geo line, and
	/// MIDDLE_ROOT leaves room for the geo line alone.
	/// </summary>
	private const float TOP_ROOT = 90f;
	private const float MIDDLE_ROOT = 61f;
	private const float BOTTOM_ROOT = 32f;
	private const float HEADER_BANNER_HEIGHT = 30f;
	private const float TASK_BANNER_HEIGHT = 28f;

	public void Init(string entityTemplateId, QuestDetailsPopup parent)
	{
		Parent = parent;
		questEtId = entityTemplateId;
		// Every task row starts hidden, so only rows later turned on by SetupTask are shown.
		UnityEngine.GameObject[] taskContainers = TaskContainers;
		int i = 0;
		for (int num = taskContainers.Length; i < num; i++)
		{
			taskContainers[i].SetActive(false);
		}
		questComponent = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId).GetComponent<QuestComponent>();
		if (parent.IsCampaign)
		{
			CampaignRoot.SetActive(true);
			// When this check fails, the description is hidden. The locked marker shows if the
			// "_completions" counter is zero or below; otherwise the completed marker shows.
			if (!questComponent.Requirements.Check("Locked").Success)
			{
				DescriptionRoot.SetActive(false);
				if (GameState.Player.GetCounterValue(entityTemplateId + "_completions") <= 0.0)
				{
					LockedNodeRoot.SetActive(true);
				}
				else
				{
					CompleteNodeRoot.SetActive(true);
				}
			}
			else
			{
				SetupHeaders();
				ActiveCampaignNodeRoot.SetActive(true);
			}
		}
		else
		{
			SetupHeaders();
			QuestRoot.SetActive(true);
		}
	}

	protected void SetupHeaders()
	{
		// Header text is chosen in this order: a localized "_mapheader" key, then the quest's
		// position in its mission's quest list, and otherwise the header is hidden.
		if (JB.HasKey(questEtId + "_mapheader", "Quests"))
		{
			HeaderLabel.text = JB.Loc(questEtId + "_mapheader", "Quests");
		}
		else if (!string.IsNullOrEmpty(questComponent.Mission))
		{
			MissionComponent component = ServiceLocator.EntityTemplates.getEntityTemplateByName(questComponent.Mission).GetComponent<MissionComponent>();
			int num = -1;
			for (int i = 0; i < component.Quests.Length; i++)
			{
				if (component.Quests[i] == questEtId)
				{
					num = i;
					break;
				}
			}
			// If the quest is missing from its mission's list, the method returns here and all of
			// the layout below is left untouched.
			if (num < 0)
			{
				GameLog.warn("Mission/quest mismatch");
				return;
			}
			// The position is 1-based; for example, index 2 in a five-quest mission gives first
			// "3" and second "5".
			HeaderLabel.text = JB.LocWithParams("quest_progress_label", Hash.Create("first", (num + 1).ToString(), "second", component.Quests.Length.ToString()));
		}
		else
		{
			HeaderRoot.SetActive(false);
		}
		if (TaskRoot.activeSelf)
		{
			FooterPointer.gameObject.SetActive(false);
		}
		// The description starts invisible with the pointer at 19. Each branch below then decides
		// whether to reveal it and where the pointer goes.
		DescriptionRoot.GetComponent<UIPanel>().alpha = 0f;
		FooterPointer.gameObject.transform.setLocalY(19f);
		// There are three layouts: a localized "_geo" line exists; no geo line and the first
		// requirement is not combat; or no geo line with a combat requirement.
		if (JB.HasKey(questEtId + "_geo", "Quests"))
		{
			DescriptionRoot.GetComponent<UIPanel>().alpha = 1f;
			FooterPointer.alpha = 1f;
			HeaderRoot.transform.setLocalY(MIDDLE_ROOT);
			SubHeader2Label.text = JB.Loc(questEtId + "_geo", "Quests");
			string resourceName = "e_resource_food";
			// A value of -1 means no cost or power is known, so the label checks below hide those
			// rows unless a combat template supplies positive values.
			int num2 = -1;
			int num3 = -1;
			if (questComponent.QuestTasks.Requirements[0].Type == "CombatRequirement")
			{
				Requirement requirement = questComponent.QuestTasks.Requirements[0];
				UnityEngine.GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(requirement.CounterName);
				if (entityTemplateByName != null)
				{
					CombatComponent component2 = entityTemplateByName.GetComponent<CombatComponent>();
					if (component2 != null)
					{
						resourceName = component2.GetRequiredResource();
						num2 = component2.GetRequiredResourceAmount();
						num3 = GetCombatPower(component2);
					}
				}
			}
			if (num2 > 0)
			{
				FoodCostRootGO.SetActive(true);
				FoodCostLabel.text = num2.ToString("N0");
				// When a cost row is shown, the pointer drops to -10 to make room for it.
				FooterPointer.gameObject.transform.setLocalY(-10f);
				FootCostIcon.LoadResourceIcon(resourceName);
			}
			else
			{
				FoodCostRootGO.SetActive(false);
			}
			if (num3 > 0)
			{
				SubHeader1Root.SetActive(true);
				SubHeader1Label.text = JB.Loc("node_power") + num3;
				// A power line moves the header up to TOP_ROOT, above the geo line that is placed
				// at MIDDLE_ROOT.
				HeaderRoot.transform.setLocalY(TOP_ROOT);
			}
			else
			{
				SubHeader1Root.SetActive(false);
			}
		}
		else if (questComponent.QuestTasks.Requirements[0].Type != "CombatRequirement")
		{
			if (questComponent.QuestTasks.Requirements[0].Type != "HeroRequirement")
			{
				// The header height grows with the number of requirements; for example, three
				// requirements give 30 + 28 × 3 = 114.
				HeaderRoot.transform.setLocalY(30f + 28f * (float)questComponent.QuestTasks.Requirements.Length);
			}
			else
			{
				HeaderRoot.transform.setLocalY(32f);
			}
			if (questComponent.QuestTasks.Requirements.Length > 1)
			{
				FooterPointer.gameObject.transform.setLocalY(15f);
			}
			else
			{
				FooterPointer.gameObject.transform.setLocalY(44f);
			}
			DescriptionRoot.GetComponent<UIPanel>().alpha = 1f;
			// The pointer is only made visible when the header was not hidden by the header-text
			// step above.
			if (HeaderRoot.activeSelf)
			{
				FooterPointer.alpha = 1f;
			}
			SubHeader1Root.SetActive(false);
			SubHeader2Root.SetActive(false);
			FoodCostRootGO.SetActive(false);
		}
		else
		{
			Requirement requirement2 = questComponent.QuestTasks.Requirements[0];
			UnityEngine.GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(requirement2.CounterName);
			// If the combat template or its CombatComponent is missing, the method returns with
			// the description still at alpha 0.
			if (entityTemplateByName2 == null)
			{
				return;
			}
			CombatComponent component3 = entityTemplateByName2.GetComponent<CombatComponent>();
			if (component3 == null)
			{
				return;
			}
			int combatPower = GetCombatPower(component3);
			SubHeader1Label.text = JB.Loc("node_power") + combatPower;
			SubHeader2Label.text = JB.Loc("node_defender") + component3.DefenseHeroes.Count;
			string requiredResource = component3.GetRequiredResource();
			int requiredResourceAmount = component3.GetRequiredResourceAmount();
			if (requiredResourceAmount > 0)
			{
				FoodCostRootGO.SetActive(true);
				FoodCostTitleLabel.text = JB.Loc("node_cost");
				FoodCostLabel.text = requiredResourceAmount.ToString("N0");
				FooterPointer.gameObject.transform.setLocalY(-10f);
				FootCostIcon.LoadResourceIcon(requiredResource);
			}
			else
			{
				FoodCostRootGO.SetActive(false);
			}
			DescriptionRoot.GetComponent<UIPanel>().alpha = 1f;
			FooterPointer.alpha = 1f;
		}
	}

	/// <summary>
	/// Hero defenders are rebuilt as temporary stats: evolve level 1, the XP needed for their
	/// configured level, no equipment or traits, then synced with the combat config. Unit defenders
	/// use blank temporary stats. Each power is cut to an int before it is added.
	/// </summary>
	private int GetCombatPower(CombatComponent combatComp)
	{
		List<CombatHeroElement> defenseHeroes = combatComp.DefenseHeroes;
		int num = 0;
		for (int i = 0; i < defenseHeroes.Count; i++)
		{
			EntityPersistentData entityPersistentData = new EntityPersistentData();
			// Hero names go through Util.ParseTarget before the lookup, while unit names below are
			// looked up as they are.
			StatisticsComponent component = ServiceLocator.EntityTemplates.getEntityTemplateByName(Util.ParseTarget(defenseHeroes[i].Name)).GetComponent<StatisticsComponent>();
			entityPersistentData.Stats = new StatisticsData();
			entityPersistentData.Stats.isTemp = true;
			entityPersistentData.Stats.CurrentEquipment = new List<string>();
			entityPersistentData.Stats.EvolveLevel = 1.0;
			entityPersistentData.Stats.XP = ServiceLocator.GrowthCurveManager.GetXpRequiredForHeroLevel(defenseHeroes[i].Level);
			entityPersistentData.Stats.Traits = new Dictionary<string, int>();
			entityPersistentData.Stats.SyncWithCombatConfig(defenseHeroes[i], component);
			num += (int)component.GetPower(entityPersistentData);
		}
		List<CombatUnitElement> defenseUnits = combatComp.DefenseUnits;
		for (int j = 0; j < defenseUnits.Count; j++)
		{
			UnityEngine.GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(defenseUnits[j].Name);
			StatisticsComponent component2 = entityTemplateByName.GetComponent<StatisticsComponent>();
			// Units whose template has no StatisticsComponent add nothing to the total.
			if (!(component2 == null))
			{
				EntityPersistentData entityPersistentData2 = new EntityPersistentData();
				entityPersistentData2.Stats = new StatisticsData();
				entityPersistentData2.Stats.isTemp = true;
				entityPersistentData2.Stats.CurrentEquipment = new List<string>();
				num += (int)component2.GetPower(entityPersistentData2);
			}
		}
		return num;
	}

	/// <summary>
	/// The index must be valid in TaskContainers, TaskLabels, CheckSprites and XSprites. Each call
	/// also shows TaskRoot and hides the footer pointer.
	/// </summary>
	public void SetupTask(int index, string label, bool isDone)
	{
		TaskRoot.SetActive(true);
		TaskContainers[index].SetActive(true);
		FooterPointer.gameObject.SetActive(false);
		TaskLabels[index].text = label;
		if (isDone)
		{
			CheckSprites[index].gameObject.SetActive(true);
			XSprites[index].gameObject.SetActive(false);
		}
		else
		{
			CheckSprites[index].gameObject.SetActive(false);
			XSprites[index].gameObject.SetActive(true);
		}
	}
}
