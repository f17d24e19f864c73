/*
 * Gives a training fixture a context-menu button that opens a training popup, and switches the
 * fixture's visual state on whether any of the player's heroes could still train there.
 * UpdateInteraction asks hasTrainableHero, which matches each hero's primary attribute and level
 * against the fixture's HeroTrainComponent, and the "Collect" state restyles the guitar-pick
 * chiclet. ShowPopup uses the static TrainingPopup.Instance to keep a second popup from opening.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrainingInteraction : BaseInteraction
{
    protected GameObject UpgradeFixtureAsset;
    
    public TrainingInteraction() : base()
    {
    }

    public override void Init(InteractionController controller)
    {
        base.Init(controller);
    }

    public override List<ContextMenuButton> GetContextMenuButtons()
    {
        List<ContextMenuButton> contextMenuButtons = new List<ContextMenuButton>();
        
        GameObject mainButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
        
        var EntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId, false);
        HeroTrainComponent HeroTrain = EntityTemplate.GetComponent<HeroTrainComponent>();     
        
        mainButton.GetComponent<ContextMenuButton>().Init(this, "ShowPopup", "Build", true);
        
        // The icon prefab name is "ContextMenuIconTrain" followed by the fixture's
        // PrimaryAttribute, so each attribute needs its own prefab.
        var TrainButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconTrain"+HeroTrain.PrimaryAttribute);
        
        mainButton.AddChild(TrainButton);
        TrainButton.transform.localPosition = new Vector3(0,1,0);
        TrainButton.transform.localScale = Vector3.one;
        TrainButton.GetComponent<UIWidget>().depth = 2;
        
        contextMenuButtons.Add(mainButton.GetComponent<ContextMenuButton>());
        return contextMenuButtons;
    }

    public bool hasTrainableHero()
    {   
        // player must be able to see Guitar Picks to use the training pulse
        if (GameState.Player.CanSeeGuitarPicks == false)
        {
            return false;
        }
        
        // does the user have any trainable heroes?
        bool hasTrainableHero = false;

        var TrainingFixture = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId, false);
        HeroTrainComponent TrainingFixtureAttributes = TrainingFixture.GetComponent<HeroTrainComponent>();

        // Stops at the first hero whose primary attribute matches the fixture and whose level is
        // still below MaxLevel; with no heroes, or none matching, the result stays false.
        foreach (KeyValuePair<string, EntityPersistentData> hero in GameState.Player.Heroes)
        {           
            var HeroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.Value.EntityTemplateId, false);
            StatisticsComponent HeroAttributes = HeroTemplate.GetComponent<StatisticsComponent>();

            if(HeroAttributes.PrimaryAttribute == TrainingFixtureAttributes.PrimaryAttribute)
            {
                // heroLevel holds the XP stat truncated to an int, not a level; the growth curve
                // turns it into the level compared below.
                int heroLevel = (int) GameState.Player.Heroes[hero.Key].Stats.XP;
                int currentLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(heroLevel);

                // The comparison is strict, so a hero exactly at MaxLevel is not trainable.
                if(currentLevel < TrainingFixtureAttributes.MaxLevel)
                {
                    hasTrainableHero = true;
                    break;
                }
            }
        }           

        return hasTrainableHero;                      
    }

    

    public override void UpdateInteraction()
    {
        
        // Any result other than a trainable hero falls back to "Default", which HandleVisualState
        // leaves unstyled.
        if(hasTrainableHero())
        {
            SetVisualState("Collect");
        }
        else
        {
            SetVisualState("Default");
        }
    }

    protected override void HandleVisualState(string newState)
    {
        switch (newState)
        {
            case "Collect":
                setCollectState();
                break;
            // Only "Collect" changes the visuals here; "Default" and any other state do nothing.
            default:
            break;
        }
    }
    
    protected void setCollectState()
    {
        var EntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId, false);

        HeroTrainComponent HeroTrain = EntityTemplate.GetComponent<HeroTrainComponent>();

        SetActionText("ContextMenuIconTrain"+HeroTrain.PrimaryAttribute, "Default");
        ChicletGuitarPick chic = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
        
        // The grid is turned off so it does not reposition the chiclet after its position is set
        // on the next lines.
        ContextMenuRoot.GetComponent<UIGrid>().enabled = false;
        
        ChicGuitarPick.transform.localPosition = new Vector3(0, -25, 0);
        chic.SetAsSmallPick(chic.DarkBackgroundColor);
        chic.PlusIcon.SetActive(false);
        chic.IconRoot.transform.localScale = new Vector3(0.8f, 0.8f, 1);     
    }

    public void ShowPopup()
    {  
        // A popup already recorded in Instance makes further clicks do nothing, so only one
        // training popup is opened at a time.
        if(TrainingPopup.Instance == null)
        {
            var popup = ServiceLocator.UIManager.OpenPopupImmediate<TrainingPopup>("TrainingPopup", true, true);
            TrainingPopup.Instance = popup;
            popup.Setup(Controller);          
        }
    }
    
    // which states can a user select this thing from?
    public override bool IsEmptyState(string state)
    {
        // The state argument is ignored; the answer depends only on whether the controller reports
        // the fixture as selected.
        return Controller.IsFixtureSelected();
    }
}
