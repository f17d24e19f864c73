/*
 * A serializable holder of five public fields, with no behavior of its own.
 */
using UnityEngine;
using System;

[Serializable]
public class CrossSceneState
{
    public double LastGuildUpdatedTime;
    public bool SoftSyncRequested;
    public string ScenarioRequested;
    public bool HasAutoPoppedMOTD;
    public string PlayerIDToView;
}
