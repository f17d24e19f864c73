/*
 * Announces a hero's oath to a house. Setup reads the first resident of the given building, fills
 * the message with the resident's localized class and the house name from its statistics, and
 * shows the icon root matching the hero's primary attribute. Setup reports readiness to the UI
 * manager even when no resident is found. OnOpen plays a stinger after the base open.
 */
using UnityEngine;

public class HouseOfXPopup : PopupBehavior
{
    public UILabel Label;

    public GameObject IntRoot;

    public GameObject StrRoot;

    public GameObject AgiRoot;

    protected GameObject activeRoot;

    public void Setup(string buildingId)
    {
        EntityPersistentData entityPersistentData = GameState.Map.Fixtures[buildingId];
        if (entityPersistentData != null && entityPersistentData.Processing != null && entityPersistentData.Processing.Residents != null && entityPersistentData.Processing.Residents.Count > 0)
        {
            EntityPersistentData entityPersistentData2 = entityPersistentData.Processing.Residents[0];
            GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData2.EntityTemplateId);
            StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
            Label.text = JB.LocWithParams("hero_swore_oath", Hash.Create("class", JB.Loc(entityPersistentData2.EntityTemplateId, "Classes"), "buildingName", component.HouseName));
            // All three roots are hidden first so that only the matched one stays visible.
            IntRoot.SetActive(value: false);
            StrRoot.SetActive(value: false);
            AgiRoot.SetActive(value: false);

            switch (component.PrimaryAttribute)
            {
                case "Intellect":
                    activeRoot = IntRoot;
                    break;
                case "Strength":
                    activeRoot = StrRoot;
                    break;
                case "Agility":
                    activeRoot = AgiRoot;
                    break;
            }
            activeRoot.SetActive(value: true);
        }
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public override void OnOpen()
    {
        base.OnOpen();
        ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");
    }
}
