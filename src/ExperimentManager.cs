/*
 * Keeps the player's experiment settings as a two-level map from resource or experiment name to
 * attribute name to raw value, and converts values when they are read. loadExperimentData must run
 * before any getter; a getter called earlier logs a fatal message. A missing name or attribute
 * returns the caller's default, and getVariant returns 0 when an experiment has no "variant"
 * attribute.
 */
using System;
using System.Collections.Generic;

public class ExperimentManager
{
    protected Dictionary<string, Dictionary<string, object>> ExperimentData;
    protected bool ExperimentDataLoaded = false;
    
    public ExperimentManager() {}

    /// <summary>
    /// Each call rebuilds the whole map. Null data leaves the map empty but still marks it loaded.
    /// Each top-level value is read as a dictionary of attributes, and every attribute value is
    /// stored unconverted.
    /// </summary>
    public void loadExperimentData(Dictionary<string, object> data)
    {
        ExperimentData = new Dictionary<string, Dictionary<string, object>>();
        if (data != null)
        {
            foreach ( KeyValuePair<string, object> kvp in data )
            {
                string resourceName = kvp.Key;
                Dictionary<string, object> dict = kvp.Value as Dictionary<string, object>;
                foreach ( KeyValuePair<string, object> kvp2 in dict )
                {
                    string attribName = kvp2.Key;
                    GameLog.debug("attribName: " + attribName);
                    GameLog.debug("resourceName: " + resourceName);
                    if (!ExperimentData.ContainsKey(resourceName))
                    {
                        ExperimentData[resourceName] = new Dictionary<string, object>();
                    }
                    ExperimentData[resourceName][attribName] = kvp2.Value;
                }
            }
        }

        ExperimentDataLoaded = true;
    }

    public void BuildExperimentTemplates()
    {
    }

    /// <summary>
    /// Convert.ToBoolean takes a bool, a "true"/"false" string in any case, or a number, where any
    /// nonzero value means true.
    /// </summary>
    public bool getBoolValue(string resourceName, string resourceAttrib, bool defaultValue)
    {
        if (!ExperimentDataLoaded)
        {
            GameLog.fatal("Trying to retrieve experiment before player data loaded : " + resourceName);
        }
        bool value = defaultValue;
        if (ExperimentData.ContainsKey(resourceName) && ExperimentData[resourceName].ContainsKey(resourceAttrib))
        {
            value = Convert.ToBoolean( ExperimentData[resourceName][resourceAttrib] );
        }
        return value;
    }

    public double getDoubleValue(string resourceName, string resourceAttrib, double defaultValue)
    {
        if (!ExperimentDataLoaded)
        {
            GameLog.fatal("Trying to retrieve experiment  player data loaded : " + resourceName);
        }
        double value = defaultValue;
        if (ExperimentData.ContainsKey(resourceName) && ExperimentData[resourceName].ContainsKey(resourceAttrib))
        {
            value = Convert.ToDouble( ExperimentData[resourceName][resourceAttrib]);
        }
        return value;
    }

    /// <summary>
    /// Convert.ToInt32 rounds fractional values to the nearest even integer, so a stored 2.5
    /// becomes 2 and 3.5 becomes 4.
    /// </summary>
    public int getIntValue(string resourceName, string resourceAttrib, int defaultValue)
    {
        if (!ExperimentDataLoaded)
        {
            GameLog.fatal("Trying to retrieve experiment betfore player data loaded : " + resourceName);
        }
        int value = defaultValue;
        if (ExperimentData.ContainsKey(resourceName) && ExperimentData[resourceName].ContainsKey(resourceAttrib))
        {
            value = Convert.ToInt32(ExperimentData[resourceName][resourceAttrib]);
        }
        return value;
    }

    public string getStringValue(string resourceName, string resourceAttrib, string defaultValue)
    {
        if (!ExperimentDataLoaded)
        {
            GameLog.fatal("Trying to retrieve experiment betfore player data loaded : " + resourceName);
        }
        string value = defaultValue;
        if (ExperimentData.ContainsKey(resourceName) && ExperimentData[resourceName].ContainsKey(resourceAttrib))
        {
            value = Convert.ToString(ExperimentData[resourceName][resourceAttrib]);
        }
        return value;
    }

    /// <summary>
    /// Reads the "variant" attribute of the named experiment, so variant 0 doubles as the answer
    /// for an unknown experiment.
    /// </summary>
    public int getVariant(string experimentName)
    {
        int variant = 0;
        if (!ExperimentDataLoaded)
        {
            GameLog.fatal("Trying to retrieve experiment betfore player data loaded : " + experimentName);
        }
        if (ExperimentData.ContainsKey(experimentName) && ExperimentData[experimentName].ContainsKey("variant"))
        {
            variant = Convert.ToInt32(ExperimentData[experimentName]["variant"]);
        }
        return variant;
    }
}
