using UnityEngine;
using System.Collections.Generic;

// used to hold all temporary assets the player has acquired the current session
public class Session {

    /// <summary>
    /// Card ids in the order they were gained; duplicates are kept.
    /// </summary>
    public List<string> CardsGainedThisSession = new List<string>();
    public Dictionary<string, object> PackPreviews = new Dictionary<string, object>();
    public Dictionary<string, object> CardPackPreviewsHidden = new Dictionary<string, object>();

    /// <summary>
    /// the cached state of "auto-battle" (whether or not battle animations will be skipped) for this session.
    /// this is to instantly toggle on and off during a battle.
    /// </summary>
    public bool AutoBattleEnabled;

    /// <summary>
    /// The cached state of "Always Dual" -- if set, simulates a second copy of the battle and compares the results
    /// </summary>
    public bool DualBattleDebugEnabled;


}
