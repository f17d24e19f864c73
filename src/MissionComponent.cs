/*
 * Treats a set of quests as one mission. CheckForAllComplete fires the OnComplete trigger and
 * activates event missions once every listed quest has a completion counter above zero. Activate
 * fires OnActivate and queues a server transaction for this template.
 */
using System.Collections.Generic;
using UnityEngine;

/* Use this guy to "fake" quests that do their own thing */
public class MissionComponent : BaseComponent {

    public const string CAMPAIGN = "campaign";

    /***************************
    * Public Member Variables
    ***************************/
    public string[] Quests;
    public bool Repeatable;

    public string HeroReward;
    public string SpecialFlag;
	public TriggerData[] OnComplete;

	public RequirementCollection Requirements;

    /**************************
    * BaseComponent overrides
    ***************************/
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        if (componentData.ContainsKey("Quests"))
        {
            var kvpQuests = componentData["Quests"] as List<object>;
            Quests = new string[kvpQuests.Count];
            for (int i = 0; i < kvpQuests.Count; i++)
            {
                Quests[i] = kvpQuests[i].ToString();
            }
        }

        if (componentData.ContainsKey("OnComplete"))
        {
            OnComplete = TriggerComponent.populateTriggerArray(null, "OnComplete", componentData["OnComplete"] as List<object>);
        }

        Requirements = new RequirementCollection();

        if (componentData.ContainsKey("Requirements"))
        {
            Requirements.Initialize(componentData["Requirements"] as Dictionary<string, object>);
        }

        base.InitializeComponent(entityName, componentData);
    }

    /// <summary>
    /// A null quest list returns without firing; an empty array leaves allComplete true, so the
    /// triggers fire.
    /// </summary>
    public void CheckForAllComplete()
    {
        bool allComplete = true;

        if (Quests == null)
        {
            return;
        }

        for (int i = 0; i < Quests.Length; i++)
        {
            var questId = this.Quests[i];
            // Completion is read from the player counter named after the quest id plus
            // "_completions".
            var completed = GameState.Player.GetCounterValue(questId + "_completions");
            if (completed <= 0)
            {
                allComplete = false;
            }
        }

        if (allComplete)
        {
            ServiceLocator.TriggerManager.HandleTrigger(gameObject, "OnComplete");
            ServiceLocator.QuestManager.ActivateEventMissions();
        }
    }

    public void Activate()
    {
        ServiceLocator.TriggerManager.HandleTrigger(gameObject, "OnActivate");
        ActivateMissionTransaction activateMission = new ActivateMissionTransaction(gameObject.GetEntityTemplateId());
        activateMission.queue();
    }
}
