/*
 * Restores a building's persisted result. ResultBuilding is loaded only when its key is present
 * and non-null; otherwise it keeps whatever value it already had.
 */
using System.Collections.Generic;

public class MorphableBuildingData : BaseComponentPersistentData {
    public EntityPersistentData ResultBuilding;

    public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
    {
        if (componentData.ContainsKey("ResultBuilding") && componentData["ResultBuilding"] != null) {
            ResultBuilding = EntityPersistentData.LoadFromServer(componentData["ResultBuilding"] as Dictionary<string, object>);
        }
    }
}
