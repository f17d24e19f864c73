/*
 * Shared tag strings for maps, missions, achievements, consumable kinds, capture, currency packs,
 * artifacts, world events, gear slots and relics, so every caller uses one spelling.
 */
using UnityEngine;

public class Tags 
{
    public const string MAP = "map";
    public const string MISSION = "mission";
    public const string ACHIEVMENT = "achievement";

    public const string HEAL_CONSUMABLE = "heal";
    public const string REVIVE_CONSUMABLE = "revive";
    public const string ENERGY_CONSUMABLE = "energy";
	public const string XP_CONSUMABLE = "xpconsumable";
    public const string OTHER_CONSUMABLE = "other";
    /// <summary>
    /// CONSUMABLE is a separate value from the specific consumable kinds above.
    /// </summary>
    public const string CONSUMABLE = "consumable";

    public const string CAPTURE = "capture";
    public const string PACK_CURRENCY = "currencypack";
    public const string ARTIFACTS = "artifact";

    public const string EVENTS = "worldEvents";

    public const string GEAR = "gear";
    public const string GEAR_RING = "ring";
    public const string GEAR_NECK = "neck";
    public const string GEAR_CHARM = "charm";

	public const string RELIC = "relic";
}
