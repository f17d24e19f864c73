/*
 * Frames a hero portrait with label icons, a primary attribute icon, evolve stars and a three-part
 * border whose color follows equipment level. Init hides the panel by setting a TweenAlpha to 0,
 * registers OnPortraitLoaded and then starts the portrait load, so the panel fades in only when
 * every portrait layer is ready. Refresh updates only the stars and border and can be called again
 * without reloading the portrait.
 */
using UnityEngine;

public class HeroPortraitPanel : MonoBehaviour {
    public GameObject PortraitContainer;
    public HeroPortrait HeroPortrait;
    public GameObject StarRoot; //Not used anymore
    public GameObject[] StarSprites;
    public GameObject LabelRoot;
    public UISprite[] LabelIcons;
    public UISprite AttributeIcon;
    public UISprite BorderTop;
    public UISprite BorderCenter;
    public UISprite BorderBottom;

    protected const int LABEL_ROOT_X = 60;

    public void Init(EntityPersistentData heroData, StatisticsComponent statsConfig) {
        if (!this.gameObject.HasComponent<TweenAlpha>()) {
            this.gameObject.AddComponent<TweenAlpha>();
        }
        this.gameObject.GetComponent<TweenAlpha>().value = 0;

        // Assigned before HeroPortrait.Init because the portrait can finish loading, and clear its
        // callback, within that call when its layers are already current.
        HeroPortrait.OnLoadedCallback = OnPortraitLoaded;
        HeroPortrait.Init(heroData, true);

        for (int i = 0; i < LabelIcons.Length; i++) {
            LabelIcons[i].gameObject.SetActive(false);
        }

        // Labels are packed at the end of LabelIcons: with 4 icons and 2 labels they go into slots
        // 2 and 3, leaving slots 0 and 1 hidden.
        int index = LabelIcons.Length - statsConfig.Labels.Count;
        for (int i = 0; i < statsConfig.Labels.Count; i++) {
            LabelIcons[index].spriteName = StatisticsComponent.mapLabelToIcon(statsConfig.Labels[i]);
            LabelIcons[index].gameObject.SetActive(true);
            index++;
        }

        LabelRoot.transform.setLocalX(LABEL_ROOT_X);

        // Without a primary attribute, the icon's active state is left as it was.
        if (statsConfig.PrimaryAttribute != null) {
            AttributeIcon.gameObject.SetActive(true);
            AttributeIcon.spriteName = "IconAttribute" + statsConfig.PrimaryAttribute + "@sprite";
        }

        Refresh(heroData.Stats);
    }

    public void OnPortraitLoaded() {
        TweenUtil.FadeIn(this.gameObject, 0.25f, 0);
    }

    public void Refresh(StatisticsData statsData) {
        // Every star is resized to the first star's current size after its sprite changes. Stars
        // with an index below EvolveLevel are filled, so EvolveLevel 2 fills stars 0 and 1.
        Vector2 iconSize = StarSprites[0].GetComponent<UISprite>().localSize;

        for (int i = 0; i < StarSprites.Length; i++) {
            StarSprites[i].GetComponent<UISprite>().spriteName = i < statsData.EvolveLevel ? "ImgStarFill@sprite" : "ImgStarEmpty@sprite";
            StarSprites[i].GetComponent<UISprite>().width = (int)iconSize.x;
            StarSprites[i].GetComponent<UISprite>().height = (int)iconSize.y;
        }

        BorderTop.spriteName = getBorderTopSpriteName((int)statsData.EquipmentLevel);
        BorderCenter.spriteName = getBorderCenterSpriteName((int)statsData.EquipmentLevel);
        // The center slice spans the portrait height minus 25, that is 425 - 25 = 400.
        BorderCenter.height = (int)HeroPortrait.PORTRAIT_HEIGHT - 25;
        BorderBottom.spriteName = getBorderBottomSpriteName((int)statsData.EquipmentLevel);
    }

    #region Private Helpers
    /// <summary>
    /// Equipment levels 0 to 9 each have their own top sprite, and other values fall back to the
    /// default name, as in the center and bottom helpers.
    /// </summary>
    private string getBorderTopSpriteName(int level) {
        switch (level) {
            case 0: return "BorderWhiteTop01@sprite";
            case 1: return "BorderGreenTop01@sprite";
            case 2: return "BorderGreenTop02@sprite";
            case 3: return "BorderBlueTop01@sprite";
            case 4: return "BorderBlueTop02@sprite";
            case 5: return "BorderBlueTop03@sprite";
            case 6: return "BorderPurpleTop01@sprite";
            case 7: return "BorderPurpleTop02@sprite";
            case 8: return "BorderPurpleTop03@sprite";
            case 9: return "BorderPurpleTop04@sprite";
        }

        return "BorderWhiteTop01";
    }

    /// <summary>
    /// Center slices change only with the color band: 0 is white, 1 to 2 green, 3 to 5 blue, and 6
    /// to 9 purple.
    /// </summary>
    private string getBorderCenterSpriteName(int level) {
        switch (level) {
            case 0: return "BorderWhiteSlice@sprite";
            case 1:
            case 2: return "BorderGreenSlice@sprite";
            case 3:
            case 4:
            case 5: return "BorderBlueSlice@sprite";
            case 6:
            case 7:
            case 8:
            case 9: return "BorderPurpleSlice@sprite";
        }

        return "BorderWhiteSlice";
    }

    private string getBorderBottomSpriteName(int level) {
        switch (level) {
            case 0: return "BorderWhiteBottom01@sprite";
            case 1: return "BorderGreenBottom01@sprite";
            case 2: return "BorderGreenBottom02@sprite";
            case 3: return "BorderBlueBottom01@sprite";
            case 4: return "BorderBlueBottom02@sprite";
            case 5: return "BorderBlueBottom03@sprite";
            case 6: return "BorderPurpleBottom01@sprite";
            case 7: return "BorderPurpleBottom02@sprite";
            case 8: return "BorderPurpleBottom03@sprite";
            case 9: return "BorderPurpleBottom04@sprite";
        }

        return "BorderWhiteBottom01";
    }
    #endregion
}
