/*
 * Starts recruiting at a building from two parent heroes and flushes at once. The constructor
 * records both ids on the player as the last recruiters before any reply arrives. When the reply
 * has both heroResult and eId, the new hero's persistent data is built and stored on the
 * building's Recruitment with a duration override. The hero's reveal assets are then prefetched.
 */
using System.Collections.Generic;

public class StartRecruitingTransaction : BaseTransaction {

    protected string buildingId;

    public StartRecruitingTransaction(string entityId, string hero0, string hero1)
        : base() {

        Service = "HeroService";
        Method = "StartRecruit";

        Args.Add("entityId", entityId);
        Args.Add("id0", hero0);
        Args.Add("id1", hero1);

        buildingId = entityId;
        GameState.Player.LastRecruiterA = hero0;
        GameState.Player.LastRecruiterB = hero1;
        FlushImmediately = true;
    }

    public override void onComplete() {
        if (ResultsRaw.ContainsKey("heroResult") && ResultsRaw.ContainsKey("eId")) {
            Dictionary<string, object> heroResult = ResultsRaw.GetSubtree("heroResult");

            EntityPersistentData tempPerData = new EntityPersistentData();
            tempPerData.Load(heroResult["PersistentData"] as Dictionary<string, object>);
            GameState.Map.Fixtures[buildingId].Recruitment.DurationOverride = ResultsRaw.SafeGetInt("DurationOverride");
            GameState.Map.Fixtures[buildingId].Recruitment.HeroResult = tempPerData;
            // The template id and instance id come from the hero result itself and overwrite
            // whatever the loaded persistent data held.
            GameState.Map.Fixtures[buildingId].Recruitment.HeroResult.EntityTemplateId = heroResult["Name"].ToString();
            GameState.Map.Fixtures[buildingId].Recruitment.HeroResult.EntityId = heroResult["InstanceId"].ToString();
            Util.PrefetchHeroRevealAssets(tempPerData);
        }
    }
}
