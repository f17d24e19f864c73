/*
 * Offers to recruit the same two heroes again. Init shows a chiclet for each hero and keeps the
 * interaction controller. One button opens the full recruitment popup for that controller. The
 * other restarts recruiting with the same pair and refreshes the controller's interactions. Both
 * buttons close this popup afterwards.
 */
using UnityEngine;

public class RecruitAgainPopup : PopupBehavior
{
    public GameObject Hero1RootGO;
    public GameObject Hero2RootGO;
    protected string hero1;
    protected string hero2;
    protected InteractionController ic;

    public void Init(InteractionController controller, string hero1, string hero2)
    {
        this.ic = controller;

        this.hero1 = hero1;
        // Each chiclet is a new prefab instance from disk, reset to the root's origin and unit
        // scale.
        GameObject hero1Chiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
        hero1Chiclet.GetComponent<HeroChiclet>().Init(hero1);
        Hero1RootGO.gameObject.AddChild(hero1Chiclet);
        hero1Chiclet.transform.localPosition = Vector3.zero;
        hero1Chiclet.transform.localScale = Vector3.one;

        this.hero2 = hero2;
        GameObject hero2Chiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
        hero2Chiclet.GetComponent<HeroChiclet>().Init(hero2);
        Hero2RootGO.gameObject.AddChild(hero2Chiclet);
        hero2Chiclet.transform.localPosition = Vector3.zero;
        hero2Chiclet.transform.localScale = Vector3.one;

        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public void OnOpenPortalClicked()
    {
        RecruitmentPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RecruitmentPopup>("BuildingRecruitPopup", true, false);
        popup.Setup(ic);
        Close();
    }

    public void OnRecruitAgainClicked()
    {
        ServiceLocator.SoundManager.PlayClip("GM_Portal_Activated_01");

        string[] heroes = new string[2];
        heroes[0] = hero1;
        heroes[1] = hero2;

        // The order of heroes is kept: hero1 first, then hero2.
        ServiceLocator.RecruitmentManager.StartRecruiting(ic, heroes);
        ic.RefreshChildInteractions();

        Close();
    }
}
