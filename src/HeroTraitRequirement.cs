/*
 * Passes when the quest in ExtraData["questData"] has a hero who owns a trait named
 * req.StringValue. Heroes are walked in QuestHeroes order, and the first matching trait returns
 * true. A hero id the player does not own returns false at once, even if a later hero has the
 * trait. Delta always returns 0.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class HeroTraitRequirement : Requirement
{
    public HeroTraitRequirement()
    {
    }

    static public double Delta(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        return 0.0;
    }

    static public bool Check(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        if (ExtraData != null && ExtraData.ContainsKey("questData"))
        {
            // If the value under "questData" is not an EntityPersistentData, the as cast makes
            // qData null.
            EntityPersistentData qData = ExtraData["questData"] as EntityPersistentData;
            foreach (string heroId in qData.Quest.QuestHeroes)
            {
                if (GameState.Player.Heroes.ContainsKey(heroId) == false)
                {
                    return false;
                }
                else
                {
                    EntityPersistentData data = GameState.Player.Heroes[heroId] as EntityPersistentData;
                    foreach (string trait in data.Stats.Traits.Keys)
                    {
                        if (trait == req.StringValue)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }
    static public string GetLocalizedString(Requirement req)
    {
        return JB.LocWithParams("requirement_heroTrait", Hash.Create("trait", req.StringValue));
    }
}
