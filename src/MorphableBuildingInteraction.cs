/*
 * Offers this building no context-menu buttons. Outside read-only mode, ShowMorphTreatment queues
 * a statue popup and sets it up from the controller and its fixture data.
 */
using System.Collections.Generic;

public class MorphableBuildingInteraction : BaseInteraction
{
    public MorphableBuildingInteraction()
    {
    }


    public override List<ContextMenuButton> GetContextMenuButtons()
    {
        List<ContextMenuButton> buttons = new List<ContextMenuButton>();
        return buttons;
    }

    public void ShowMorphTreatment()
    {
        if (Controller.isReadOnly)
        {
            return;
        }

        StatueCreatedPopup popup = ServiceLocator.UIManager.QueuePopup<StatueCreatedPopup>("StatueCreatedPopup", true, true);
        popup.Setup(Controller, Controller.FixtureData);
    }
}
