using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Unlockable 
{
    public string EntityTemplateId;       // This is the name of the Unlockable Object
    public string LocalizationKey;        // and this is the localization key that the above name will show up as.
    public int LocalizationQuantity;      // if this is set then the above LocalizationKey will have an extra argument containing the value in this field.

    public List<UnlockableElement> Labels;

    public Unlockable() {
    }
    
    /// <summary>
    /// Builds an Unlockable from config; LocalizationQuantity is -1 when absent, meaning no extra
    /// argument.
    /// </summary>
    public static Unlockable loadFromConfig(Dictionary<string, object> data)
    {
        Unlockable unlockableInsanceData = new Unlockable();
        
        if(data.ContainsKey("EntityTemplateId")) unlockableInsanceData.EntityTemplateId = data["EntityTemplateId"] as string;
        if(data.ContainsKey("LocKey"))           unlockableInsanceData.LocalizationKey = data["LocKey"] as string;
        if(data.ContainsKey("LocQuantity"))      unlockableInsanceData.LocalizationQuantity = System.Convert.ToInt32(data["LocQuantity"]);
        else                                     unlockableInsanceData.LocalizationQuantity = -1;

        // Labels is always non-null, empty when the key is missing.
        unlockableInsanceData.Labels = new List<UnlockableElement>();
        if(data.ContainsKey("Labels"))
        {
            // A Labels value that is not a list makes the foreach throw; a non-dictionary entry
            // makes labelData null.
            var labels = data["Labels"] as List<object>;
            foreach(object oLabel in labels)
            {
                var labelData = oLabel as Dictionary<string, object>;
                
                var unlockableElement = new UnlockableElement();
                
                unlockableElement.LocalizationKey = labelData.SafeGetString("LocKey", null);
                // Uses the same -1 "no quantity" convention as the parent.
                unlockableElement.LocalizationQuantity = labelData.SafeGetInt("LocQuantity", -1);
                
                unlockableInsanceData.Labels.Add(unlockableElement);
            }
        }        
        
        return unlockableInsanceData;
    }
}

/// <summary>
/// One extra label: localization key plus optional quantity, -1 when unset.
/// </summary>
[Serializable]
public class UnlockableElement
{
    public string LocalizationKey;        // localization key that the above name will show up as.
    public int LocalizationQuantity;      // if this is set then the above LocalizationKey will have an extra argument containing the value in this field.
}
