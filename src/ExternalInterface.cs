using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives settings pushed from the hosting web page and copies the known keys into global
/// configuration.
/// </summary>
public class ExternalInterface : MonoBehaviour
{
    public Callback m_InitCallback;
    public Dictionary<string, object> Environment;

    public static ExternalInterface Init()
    {
        GameObject externalGameObject = new GameObject("ExternalInterface");
        return externalGameObject.AddComponent<ExternalInterface>();
    }

    // Helper function to load the environment.
    public void LoadEnvironment(Callback callback)
    {
        // The callback runs at once, as a build with no host page gets no environment, and is not
        // stored, so an environment received later does not run it a second time.
        callback();
        return;
    }

    // Receives environment from environment (from js side).
    public void ReceiveEnvironment(string environmentRaw)
    {
        // Input that is not a JSON object leaves Environment null, and the next call then throws.
        var environment = MiniJSON.Json.Deserialize(environmentRaw) as Dictionary<string, object>;
        // Attach to the environment variable.
        Environment = environment;

        // dole out info from the server
        LoadEnvironmentFromConfig();
    }

    public void LoadEnvironmentFromConfig()
    {
        if (Environment.ContainsKey("ENVIRONMENT")) {
            // A key present with a non-string value sets null, because of the "as string" cast.
            GameEnvironment.ENVIRONMENT = Environment["ENVIRONMENT"] as string;
        }
        if (Environment.ContainsKey("BASE_SERVER_URL"))
        {
            GameConstants.BASE_SERVER_URL_OVERRIDE = Environment["BASE_SERVER_URL"] as string;
        }
        if (Environment.ContainsKey("trafficSourceKingdom")) {
            GameEnvironment.TrafficKingdom = Environment["trafficSourceKingdom"] as string;
        }

        if (Environment.ContainsKey("trafficSourcePhylum")) {
            GameEnvironment.TrafficPhylum = Environment["trafficSourcePhylum"] as string;
        }

        if (Environment.ContainsKey("trafficSourceClass")) {
            GameEnvironment.TrafficClass = Environment["trafficSourceClass"] as string;
        }


        if(Environment.ContainsKey("trafficSourceOrder")) {
            GameEnvironment.TrafficOrder = Environment["trafficSourceOrder"] as string;
        }

        if(m_InitCallback != null)
        {
            m_InitCallback();
            // The callback is cleared after running, so a later environment update does not run it
            // again.
            m_InitCallback = null;
        }
    }

    public void Call(string method, params object[] args)
    {
    }
}
