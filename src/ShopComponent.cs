/*
 * Builds a shop entry's requirements, kept as an empty collection when "ShopRequirements" is
 * absent, before base initialization runs.
 */
using System.Collections.Generic;

public class ShopComponent : BaseComponent
{
    public double ProcessTime;
    public int RequiredSlots;
    public int FreeItemProcessTime;

    public RequirementCollection ShopRequirements;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        ShopRequirements = new RequirementCollection();

        if (componentData.ContainsKey("ShopRequirements"))
        { 
            ShopRequirements.Initialize(componentData["ShopRequirements"] as Dictionary<string, object>);
        }

        base.InitializeComponent(entityName, componentData);
    }
}
