/*
 * Persisted state of a processing building, kept as two parallel lists. Residents holds the
 * heroes, and ProcessingStartTime holds their start times in seconds at the same indexes.
 * StartProcessing appends to both lists, keeping the indexes aligned. Init or a load that contains
 * both keys must run first, since either list can otherwise be null.
 */
using System.Collections.Generic;

public class ProcessingData : BaseComponentPersistentData
{
    public List<EntityPersistentData> Residents
    {
        get;
        protected set;
    }

    /// <summary>
    /// Start times in seconds, index-aligned with Residents.
    /// </summary>
    public List<double> ProcessingStartTime;

    public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
    {
        //  Turn the flat array of durations into a list we can treat like a stack
        if (componentData.ContainsKey("ProcessingStartTime"))
        {
            ProcessingStartTime = new List<double>();
            var castedList = componentData["ProcessingStartTime"] as List<object>;
            foreach (object o in castedList) {
                ProcessingStartTime.Add(System.Convert.ToDouble(o));
            }
        }

        //  Turn the generic data into a list of EntityPersistentData objects we can treat like a stack
        if (componentData.ContainsKey("Residents"))
        {
            Residents = new List<EntityPersistentData>();
            var castedList = componentData["Residents"] as List<object>;
            foreach (object o in castedList)
            {
                // Each entry carries PersistentData, InstanceId and Name; Name becomes the
                // resident's EntityTemplateId.
                var residentAsVariant = o as Dictionary<string, object>;
                var curRes = new EntityPersistentData();
                curRes.Load(residentAsVariant["PersistentData"] as Dictionary<string, object>);
                curRes.EntityId = residentAsVariant["InstanceId"].ToString();
                curRes.EntityTemplateId = residentAsVariant["Name"].ToString();
                Residents.Add(curRes);
            }
        }

        // Links this component to the entity bag it was loaded into.
        Data = bag;
    }

    public void StartProcessing(EntityPersistentData heroData)
    {
        // Milliseconds are divided by 1000, so a server time of 1,500,000 ms is stored as 1500.0
        // seconds.
        ProcessingStartTime.Add(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
        Residents.Add(heroData);
    }

    /// <summary>
    /// Replaces every start time with 1, an early timestamp, while leaving the Residents list
    /// unchanged.
    /// </summary>
    public void RushProcessing()
    {
        for (int idx = 0; idx < ProcessingStartTime.Count; ++idx) {
            ProcessingStartTime[idx] = 1;
        }
    }

    /// <summary>
    /// Creates both lists empty, which StartProcessing needs before it can append.
    /// </summary>
    public void Init()
    {
        Residents = new List<EntityPersistentData>();
        ProcessingStartTime = new List<double>();
    }
}
