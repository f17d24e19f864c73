/*
 * Builds a scratch card's requirements, left empty without "Requirements", before base
 * initialization runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScratchCardComponent : BaseComponent
{
    public string ChaseETID;
    public int SurfacingPriority;
    public RequirementCollection Requirements;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        Requirements = new RequirementCollection();

        if (componentData.ContainsKey("Requirements"))
        { 
            Requirements.Initialize(componentData["Requirements"] as Dictionary<string, object>);
        }

        base.InitializeComponent(entityName, componentData);
    }
}
