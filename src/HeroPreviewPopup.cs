/*
 * Fills a popup that previews a hero class from its entity template id, before the hero is owned.
 * It reads the class's StatisticsComponent and derives the first battle trait's id from the class
 * name. It then fills the labels, builds a recruit hint from the "Recruit" requirement set and
 * loads a HeroPortrait prefab into the container. OnPopupReady is the last call, so the UI manager
 * hears about the popup only once all labels and the portrait are in place.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroPreviewPopup : PopupBehavior
{

    public UILabel Title;
    public UILabel MiniDesc;
    public UILabel BattleTraitTitle;
    public UILabel BattleTraitDesc;
    public UILabel RecruitInfo;
    public GameObject PortraitContainer;

    public void Init(string entityTemplateId)
    {

        StatisticsComponent statsConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId).GetComponent<StatisticsComponent>();

        // The trait id comes from the lower-cased class name, so class "Warrior" gives
        // "e_trait_warrior_01". The description key appends "_desc" to that id.
        string traitId = "e_trait_" + statsConfig.Class.ToLower() + "_01";


        Title.text =  JB.Loc(entityTemplateId, "Classes");
        MiniDesc.text = statsConfig.MiniDesc;
        BattleTraitTitle.text = JB.Loc(traitId, "Traits");
        BattleTraitDesc.text = JB.Loc(traitId + "_desc", "Traits");
        
        RequirementSet reqSet = statsConfig.RecruitRequirements.GetRequirementSetByName("Recruit");
        if(reqSet != null)
        {
            // Keeps the first requirement of type "PortalLevelRequirement". Only a portal level
            // above 1 gets its own localized text; no match, or level 1, falls back to a quest
            // prompt naming the class.
            Requirement req = null;
            Requirement[] reqs = reqSet.Requirements;
            for (int i=0; i< reqs.Length; i++)
            {
                if(reqs[i].Type == "PortalLevelRequirement")
                {
                    req = reqs[i];
                    break;
                }
            }
            if (req != null && req.Value > 1)
            {
                RecruitInfo.text = req.GetLocalizedString();
            }
            else
            {
                RecruitInfo.text = JB.LocWithParams("recipe_panel_prompt_quests", Hash.Create("class", JB.Loc(entityTemplateId, "Classes")));
            }
        }
        else
        {
            // A class with no "Recruit" requirement set shows no recruit hint at all.
            RecruitInfo.text = string.Empty;
        }

        GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroPortrait");
        HeroPortrait portrait = go.GetComponent<HeroPortrait>();
        portrait.Depth = 20;
        portrait.InitWithStatsComp(statsConfig, false);
        PortraitContainer.AddChild(go);
        // Resets the transform after parenting so the portrait sits at the container's origin at
        // unit scale.
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        ServiceLocator.UIManager.OnPopupReady(this);
    }
}
