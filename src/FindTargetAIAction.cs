/*
 * Chooses a target every 15 AI frames, 0.25 s. It draws priorities by weight without replacement
 * and tries each priority's traits in random order. For each trait it takes the first valid target
 * of the first action, in sorted order, that has one. The result goes out through OnTargetFound or
 * OnTargetNotFound. The trait and action behind a hit are written to Entry as a side effect of
 * GetNearestValidTarget.
 */
using UnityEngine;
using System.Collections.Generic;

public class FindTargetAIAction : BaseAIAction
{
    public CombatEntryComponent Entry;

    protected CombatAIComponent aiConfig;

    public override int FrameFrequency
    {
        get {
            return 15;
        }
    }

    public delegate void TargetFoundHandler(CombatEntryComponent entry, string priority);
    public event TargetFoundHandler OnTargetFound = delegate{};
    public delegate void TargetNotFoundHandler();
    public event TargetNotFoundHandler OnTargetNotFound = delegate{};

    public void Init(CombatEntryComponent entry)
    {
        base.Init();

        Entry = entry;

        GameObject template = Entry.EntityTemplate;
        aiConfig = template.GetComponent<CombatAIComponent>();
        if (aiConfig == null)
        {   
            template = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_hero_fighter_female", false);
            aiConfig = template.GetComponent<CombatAIComponent>();
        }
    }

    public override void OnUpdate(float delta)
    {
        CombatEntryComponent nearTarget = null;
        TraitComponent traitConfig = null;

        CombatAIPriority priority = null;

        // The copy lets drawn priorities be removed without touching the config's list.
        List<CombatAIPriority> prioritiesPool = new List<CombatAIPriority>(aiConfig.Priorities);

        while (prioritiesPool.Count > 0 && nearTarget == null)
        {
            priority = GetPriority(prioritiesPool);
            // GetPriority returns null when every weight left is zero; the search stops then.
            if (priority == null)
            {
                break;
            }
            List<TraitComponent> traits = aiConfig.GetTraitsByCombatType(priority.PriorityName);
                
            while (traits.Count > 0 && nearTarget == null)
            {
                // Traits are tried in random order, each once, until one yields a target.
                int index = Util.CombatRandom.Next(0, traits.Count);   
                traitConfig = traits[index];
                nearTarget = GetNearestValidTarget(traitConfig);
                traits.Remove(traitConfig);
            }   

            prioritiesPool.Remove(priority);
        }

        
        if (nearTarget != null)
        {
            // priority still holds the last entry drawn, which is the one that produced the
            // target.
            OnTargetFound(nearTarget, priority.PriorityName);
        }
        else
        {
            OnTargetNotFound();
        }
    }

    /// <summary>
    /// Weighted draw. Example: weights 3, 0 and 5 total 8, so rolls 0–2 pick the first entry and
    /// rolls 3–7 the third. The zero-weight entry owns an empty range and is never picked. When
    /// every weight is zero, all ranges are empty and the method returns null.
    /// </summary>
    public CombatAIPriority GetPriority(List<CombatAIPriority> prioritiesPool)
    {
        int totalWeight = 0;
        foreach (CombatAIPriority combatPriority in prioritiesPool)
        {
            totalWeight += combatPriority.Weight;
        }
        int randomPriority = Util.CombatRandom.Next(0, totalWeight);
        int acc = 0;
            
        foreach (CombatAIPriority combatPriority in prioritiesPool)
        {
            int newValue = acc + combatPriority.Weight;
            if (randomPriority >= acc && randomPriority < newValue)
            {
                return combatPriority;
            }
            acc += combatPriority.Weight;
        }

        return null;
    }

    /// <summary>
    /// Walks the actions in sorted order and returns the first entry of the first non-empty
    /// valid-target list, so the choice depends on that list's order. It also writes the trait and
    /// action to Entry; AttackTargetAIAction later replaces them with its own choice.
    /// </summary>
    public CombatEntryComponent GetNearestValidTarget(TraitComponent traitConfig)
    {
        List<CombatActionComponent> sortedActions = traitConfig.GetSortedCombatActions();

        foreach (CombatActionComponent combatAction in sortedActions)
        {   
            List<CombatEntryComponent> validTargets = Entry.GetValidTargetsForAction(combatAction);
            CombatEntryComponent target = null;

            foreach (CombatEntryComponent possibleTarget in validTargets)
            {
                if (target == null) {
                    target = possibleTarget;
                    break;
                }
            }
            
            if (target != null)
            {
                Entry.CurrentTrait = traitConfig;
                Entry.CurrentCombatAction = combatAction;
                return target;
            }
        }

        return null;
    }
}
