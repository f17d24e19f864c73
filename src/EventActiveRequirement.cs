/*
 * Passes when the player can see events and at least one active event's template has an
 * EventComponent whose EventType equals req.CounterName. Delta always returns 0, GetLocSubs
 * returns an empty dictionary and GetLocalizedString returns an empty string, so this requirement
 * adds no distance and no display text.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class EventActiveRequirement : Requirement
{
    public EventActiveRequirement()
    {
    }

    static public double Delta(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        return 0.0;
    }

    static public bool Check(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        if (GameState.Player.CanSeeEvents)
        {
            List<string> events = ServiceLocator.EventManager.GetActiveEvents();

            foreach (string eventTemplateName in events)
            {
                // Each active event name is expected to resolve to a template that carries an
                // EventComponent. The loop returns on the first match, so the order of events does
                // not change the result.
                GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventTemplateName);
                EventComponent eComp = eventTemplate.GetComponent<EventComponent>();

                if(eComp.EventType == req.CounterName)
                {
                    return true;
                }
            }

        }

        return false;
    }

    static public Dictionary<string, string> GetLocSubs(Requirement req)
    {
        Dictionary<string, string> subs = new Dictionary<string, string>();

        return subs;
    }
    static public string GetLocalizedString(Requirement req)
    {
        return string.Empty;
    }
}
