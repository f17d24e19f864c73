/*
 * Holds one narrative trigger record as public serializable fields, with a parameter dictionary
 * built lazily from ParamArray. TriggerManager copies every one of these fields into a TriggerData
 * before running the action.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class NarrativeTriggerData
{
    public string TriggerType;
    public string ActionType;
    public string ActionKey;
    public double ActionQuantity;
    public string ActionSpeaker;
    public string ActionDialog;
    public string ActionTitle;
    public string ActionButtonText;
    public double TimerDuration;
    public string[] TriggerExtraFlags;
    public string[] ParamArray;

    public NarrativeTriggerData()
    { }

    public bool IsNarrationTrigger
    {
        get
        {
            return ActionType == "NarratorLeftDialogBox" || ActionType == "NarratorRightDialogBox" || ActionType == "DecisionPoint";
        }
    }

    protected Dictionary<string, object> m_Parameters;
    public Dictionary<string, object> Params
    {
        get
        {
            if (m_Parameters == null)
            {
                m_Parameters = new Dictionary<string, object>();
                if (ParamArray != null)
                {
                    // ParamArray is read as alternating key, value entries, so it needs an even
                    // length. For example, {"Time","2"} gives Params["Time"] == "2" as a string,
                    // and a repeated key keeps its last value.
                    for (int i = 0; i < ParamArray.Length; i += 2)
                    {
                        m_Parameters[ParamArray[i]] = ParamArray[i + 1];
                    }
                }
            }
            return m_Parameters;
        }
    }
}
