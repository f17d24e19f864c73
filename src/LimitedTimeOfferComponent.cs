/*
 * Holds one limited-time offer read from entity data. InitializeComponent fills the bundle
 * contents, the linked purchase ids, the surfacing timings, the requirements and the display
 * overrides from a dictionary. Display properties return an override when one is set, and
 * otherwise a localized string keyed by the entity template id. IAP and UsualIAP find the offer
 * and its usual-price purchase among ServiceLocator.IAP's available purchases, and DiscountText
 * compares their MSRPs. Remaining time is measured either from LastSurfaceDateInMS against
 * projected server time, or from the player's offer history against a Purchase requirement.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;


[Serializable]
public class LimitedTimeOfferComponent : BaseComponent
{
    #region Properties

    public List<LTOBundledItem> Contents;
    public string Type;
    public string Event;
    public double DiscountPercentage;
    public Int32 SurfacingPriority;

    public RequirementCollection           Requirements;

    public bool HideWhenPurchased;
    public double InitialSurfaceTime;
    public double ResurfaceTime;
    public double SurfaceDuration;
    public string SurfaceShowType;
    public string AllianceBonusEntityTemplateId;
    public int AllianceBonusQuantity;

    public bool IsSurfaced;
    public double LastSurfaceDateInMS;
    public List<SurfacingLocationData> SurfacingLocations;
    private Dictionary<string, string> m_surfacingSpriteNames;

    /// <summary>
    /// Built on first read from SurfacingLocations and then cached, so later changes to that list
    /// are not reflected. A repeated Location keeps the last SpriteName.
    /// </summary>
    public Dictionary<string, string> SurfacingSpriteNames
    {
        get 
        {
            if(m_surfacingSpriteNames == null)
            {
                m_surfacingSpriteNames = new Dictionary<string, string>();
                foreach (SurfacingLocationData data in SurfacingLocations)
                {
                    m_surfacingSpriteNames[data.Location] = data.SpriteName;
                }
            }
            return m_surfacingSpriteNames;
        }
    }
    public string NameOverride;
    public string TitleOverride;
    public string DescriptionOverride;
    public string CTAOverride;
    public string DiscountOverride;
    public string AssetBundle;

    /// <summary>
    /// Returns the Android id on every platform; the iOS id parsed into iOSLinkedIapId is not read
    /// here.
    /// </summary>
    public string LinkedIap
    {
        get 
        {            
            return AndroidLinkedIapId;
        }
    }

    /// <summary>
    /// Each read rescans every available purchase and returns the last one whose entity template id
    /// equals LinkedIap, or null if none match.
    /// </summary>
    public InAppPurchaseComponent IAP
    {
        get {
            InAppPurchaseComponent linkedItem = null;
            List<InAppPurchaseComponent> purchases = ServiceLocator.IAP.GetAvailablePurchases();
            foreach (InAppPurchaseComponent purchase in purchases)
            {
                if (purchase.GetEntityTemplateId() == LinkedIap)
                {
                    linkedItem = purchase;
                }
            }
            return linkedItem; 
        }
    }

    /// <summary>
    /// Same scan as IAP but against LinkedUsualIap; its MSRP is the undiscounted reference in
    /// DiscountText.
    /// </summary>
    public InAppPurchaseComponent UsualIAP
    {
        get {
            InAppPurchaseComponent linkedItem = null;
            List<InAppPurchaseComponent> purchases = ServiceLocator.IAP.GetAvailablePurchases();
            foreach (InAppPurchaseComponent purchase in purchases)
            {
                if (purchase.GetEntityTemplateId() == LinkedUsualIap)
                {
                    linkedItem = purchase;
                }
            }
            return linkedItem; 
        }
    }

    public string LinkedUsualIap
    {
        get 
        {            
            return AndroidLinkedUsualIapId;
        }
    }
    public int NumTimesSeenThisSession;
    public bool HasBeenPurchasedThisSession;

    /// <summary>
    /// Always reports -1; remaining time comes from GetRemainingSurfaceTimeInSeconds and
    /// TimeLeftLabel.
    /// </summary>
    public int SecondsRemaining
    {
        get { return -1; }
    }

    /// <summary>
    /// True only while the Purchase set of Requirements passes; Requirements is assigned only when
    /// the data had a Requirements key.
    /// </summary>
    public bool CanBePurchased
    {
        get 
        {
            // If you fail any purchase requirements
            if (!Requirements.Check("Purchase").Success)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Falls back to the Resources key '&lt;templateId&gt;_Title'; the next three properties follow
    /// the same pattern with _TitleLong, _Description and _CTA.
    /// </summary>
    public string LtoName
    {
        get
        {
            if (!string.IsNullOrEmpty(NameOverride))
            {
                return NameOverride;
            }
            return JB.Loc(GetEntityTemplateId() + "_Title", "Resources");
        }
    }
    
    public string LtoTitle
    {
        get
        {
            if (!string.IsNullOrEmpty(TitleOverride))
            {
                return TitleOverride;
            }
            return JB.Loc(GetEntityTemplateId() + "_TitleLong", "Resources");
        }
    }
    
    public string Description
    {
        get
        {
            if (!string.IsNullOrEmpty(DescriptionOverride))
            {
                return DescriptionOverride;
            }
            return JB.Loc(GetEntityTemplateId() + "_Description", "Resources");
        }
    }
    
    public string CTA
    {
        get
        {
            if (!string.IsNullOrEmpty(CTAOverride))
            {
                return CTAOverride;
            }
            return JB.Loc(GetEntityTemplateId() + "_CTA", "Resources");
        }
    }

    /// <summary>
    /// Without an override, this needs both purchases to be found and to be distinct. The
    /// percentage is floored from the MSRPs: for example, usual 10.00 and offer 7.49 give floor(100
    /// × 2.51 / 10) = 25. In every other case it returns null, so callers must handle a missing
    /// label.
    /// </summary>
    public string DiscountText
    {
        get
        {
            if (!string.IsNullOrEmpty(DiscountOverride))
            {
                return DiscountOverride;
            }

            InAppPurchaseComponent iap = IAP;
            InAppPurchaseComponent usual = UsualIAP;
            if (iap != null && usual != null && iap != usual)
            {
                float percentOff = Mathf.Floor(100f * (((float)usual.DefaultMSRP - (float)iap.DefaultMSRP) / (float)usual.DefaultMSRP));
                return JB.LocWithParams("lto_discount", Hash.Create("discountAmount", percentOff.ToString()));
            }
            return null;
        }
    }
    #endregion

    #region Serializeable constructs
    
    [Serializable]
    public class SurfacingLocationData
    {
        public string Location;
        public string SpriteName;
    }

    [Serializable]
    public class LTOBundledItem
    {
        #region Properties
        public string EntityTemplateId;
        public string BackgroundColor;
        public int Quantity;
        public string DescriptionOverride;

        /// <summary>
        /// The override is used as a localization key when the Resources table has it, and
        /// otherwise as literal text. With parameters, the text comes from Util.DescribeHero.
        /// Otherwise it is 'x' plus the quantity in N0 format and the friendly name, so 1500
        /// becomes 'x1,500 ...' under an English culture.
        /// </summary>
        public string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(DescriptionOverride))
                {
                    if (JB.HasKey(DescriptionOverride, "Resources"))
                    {
                        return JB.Loc(DescriptionOverride, "Resources");
                    }
                    else
                    {
                        return DescriptionOverride;
                    }
                }
                else if (HasParams)
                {
                    return Util.DescribeHero(EntityTemplateId, Params);
                }
                else
                {
                    return "x" + Quantity.ToString("N0") + " " + JB.GetEntityFriendlyName(EntityTemplateId);
                }
            }
        }

        public string[] ParamArray;
        public bool HasParams
        {
            get { return ParamArray != null && ParamArray.Length > 0; }
        }

        protected Dictionary<string,object> m_Parameters;
        /// <summary>
        /// Built once from ParamArray, where each even index holds a key and the next index its
        /// value, then cached. Reassigning ParamArray afterwards leaves Params unchanged.
        /// </summary>
        public Dictionary<string,object> Params
        {
            get 
            {
                if (m_Parameters == null)
                {
                    m_Parameters = new Dictionary<string, object>();
                    if (ParamArray != null)
                    {
                        for (int i = 0; i < ParamArray.Length; i += 2)
                        {
                            m_Parameters[ParamArray[i]] = ParamArray[i + 1];
                        }
                    }
                }
                return m_Parameters;
            }
        }

        /// <summary>
        /// Unlike Description, this returns the override as is, with no localization lookup and no
        /// quantity prefix.
        /// </summary>
        public string DescriptionSansQuantity
        {
            get
            {
                if (!string.IsNullOrEmpty(DescriptionOverride))
                {
                    return DescriptionOverride;
                }
                else if (HasParams)
                {
                    return Util.DescribeHero(EntityTemplateId, Params);
                }
                else
                {
                    return JB.GetEntityFriendlyName(EntityTemplateId);
                }
            }
        }

        #endregion
    }
    #endregion

    #region Public functions
    /// <summary>
    /// With null data, only the base call runs. Otherwise each field is set only when its key
    /// exists, so earlier values stay in place; the exception is Contents, which is replaced by a
    /// new list. Platform ids come from nested IOS and Android dictionaries. Content entries that
    /// are not dictionaries are skipped, and each item's Params dictionary is flattened into
    /// ParamArray with its values turned into strings.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);

        if (componentData != null)
        {
            if (componentData.ContainsKey("Type")) { Type = (componentData["Type"]) as string; }
            if (componentData.ContainsKey("Event")) { Event = (componentData["Event"]) as string; }

            if (componentData.ContainsKey("LinkedIAP"))
            {
                Dictionary<string, object> iapData = (componentData["LinkedIAP"]) as Dictionary<string, object>;
                if (iapData != null)
                {
                    if (iapData.ContainsKey("IOS"))
                    {
                        iOSLinkedIapId = Convert.ToString(iapData["IOS"]);
                    }
                    if (iapData.ContainsKey("Android"))
                    {
                        AndroidLinkedIapId = Convert.ToString(iapData["Android"]);
                    }
                }
            }
            
            if (componentData.ContainsKey("UsualIAP"))
            {
                Dictionary<string, object> iapData = (componentData["UsualIAP"]) as Dictionary<string, object>;
                if (iapData != null)
                {
                    if (iapData.ContainsKey("IOS"))
                    {
                        iOSLinkedUsualIapId = Convert.ToString(iapData["IOS"]);
                    }
                    if (iapData.ContainsKey("Android"))
                    {
                        AndroidLinkedUsualIapId = Convert.ToString(iapData["Android"]);
                    }
                }
            }
            Contents = new List<LTOBundledItem>();
            
            if (componentData.ContainsKey("Contents"))                      
            {
                List<object> contents = (componentData["Contents"]) as List<object>;
                foreach (object a in contents)
                {
                    Dictionary<string, object> item = a as Dictionary<string, object>;
                    if (item != null)
                    {
                        LTOBundledItem itemData = new LTOBundledItem();
                        itemData.EntityTemplateId = item["EntityTemplateId"] as string;
                        itemData.Quantity = System.Convert.ToInt32(item["Quantity"]);
                        itemData.BackgroundColor = item["BackgroundColor"] as string;
                        if (item.ContainsKey("DescriptionOverride"))
                        {
                            itemData.DescriptionOverride = item["DescriptionOverride"] as string;
                        }
                        if (item.ContainsKey("Params"))
                        {
                            Dictionary<string, object> Params = (item["Params"]) as Dictionary<string, object>;
                            List<string> paramPairs = new List<string>();
                            foreach (KeyValuePair<string,object> pair in Params)
                            {
                                paramPairs.Add(pair.Key);
                                paramPairs.Add(pair.Value.ToString());
                            }
                            itemData.ParamArray = paramPairs.ToArray();
                        }
                        Contents.Add(itemData);
                    }
                }
            }

            if (componentData.ContainsKey("DiscountPercentage")) {DiscountPercentage = System.Convert.ToDouble(componentData["DiscountPercentage"]); }

            if (componentData.ContainsKey("Requirements"))
            {
                Requirements = new RequirementCollection();
                Requirements.Initialize(componentData["Requirements"] as Dictionary<string, object>);
            }

            if (componentData.ContainsKey("SurfacingPriority")) { SurfacingPriority = Convert.ToInt32(componentData["SurfacingPriority"]); }
            if (componentData.ContainsKey("HideWhenPurchased")) { HideWhenPurchased = Convert.ToBoolean(componentData["HideWhenPurchased"]); }
            if (componentData.ContainsKey("InitialSurfaceTime")) { InitialSurfaceTime = Convert.ToDouble(componentData["InitialSurfaceTime"]); }
            if (componentData.ContainsKey("ResurfaceTime")) { ResurfaceTime = Convert.ToDouble(componentData["ResurfaceTime"]); }
            if (componentData.ContainsKey("SurfaceDuration")) { SurfaceDuration = Convert.ToDouble(componentData["SurfaceDuration"]); }
            if (componentData.ContainsKey("SurfaceShowType")) { SurfaceShowType = Convert.ToString(componentData["SurfaceShowType"]); }
            if (componentData.ContainsKey("AllianceBonusEntityTemplateId")) { AllianceBonusEntityTemplateId = Convert.ToString(componentData["AllianceBonusEntityTemplateId"]); }
            if (componentData.ContainsKey("AllianceBonusQuantity")) { AllianceBonusQuantity = Convert.ToInt32(componentData["AllianceBonusQuantity"]); }

            if (componentData.ContainsKey("SurfacingLocations"))
            {
                SurfacingLocations = new List<SurfacingLocationData>();
                List<object> surfacingLocations = (componentData["SurfacingLocations"]) as List<object>;
                if (surfacingLocations != null)
                {
                    foreach (object a in surfacingLocations)
                    {
                        Dictionary<string, object> item = a as Dictionary<string, object>;
                        if (item != null)
                        {
                            SurfacingLocationData surfacingData = new SurfacingLocationData();
                            if(item.ContainsKey("Location"))
                            {
                                surfacingData.Location = item["Location"] as string;
                            }
                            if(item.ContainsKey("SpriteName"))
                            {
                                surfacingData.SpriteName = item["SpriteName"] as string;
                            }
                            SurfacingLocations.Add(surfacingData);
                        }
                    }
                }
            }

            if (componentData.ContainsKey("AssetBundle"))
            {
                AssetBundle = componentData["AssetBundle"] as string;
            }

            if (componentData.ContainsKey("DisabledShopItems")) 
            { 
                var disabledItems = (componentData["DisabledShopItems"] as List<object>);
                if (disabledItems != null)
                {
                    DisabledShopItems = new List<string>();
                    foreach (object entityId in disabledItems)
                    {
                        DisabledShopItems.Add(Convert.ToString(entityId));
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Scans the Purchase set for TimeSinceInitialOfferRequirement entries whose start is recorded
    /// in LtoOfferHistory. Game time is divided by 1000 to get seconds, so Value 86400 with 3600 s
    /// elapsed gives 82800 s. Returns an empty string when no time remains or no such entry exists;
    /// with several entries, the last positive one sets the label.
    /// </summary>
    public string TimeLeftLabel
    {
        get
        {
            string label = string.Empty;
            RequirementSet requirementSet = Requirements.GetRequirementSetByName("Purchase");

            if (requirementSet != null)
            {
                for (int i = 0; i < requirementSet.Requirements.Length; i++)
                {
                    Requirement req = requirementSet.Requirements[i];

                    if (req.Type == "TimeSinceInitialOfferRequirement")
                    {
                        string counterName = req.CounterName;

                        if (GameState.Player.LtoOfferHistory.ContainsKey(counterName))
                        {
                            double remaining = req.Value - ((ServiceLocator.time.gameTime/1000.0d) - GameState.Player.LtoOfferHistory[counterName]);
                            if (remaining > 0) 
                            {
                                label = Util.FormatTime(remaining, true, false);
                            }
                        }
                    }
                }
            }

            return label;
        }
    }
    
    #endregion

    #region Calculated properties
    public List<string> DisabledShopItems;

    public const string PRESENTATION_TOWNPOPUP = "town_popup";
    public const string PRESENTATION_TOWNHUD = "town_hud";
    public const string PRESENTATION_STOREFRONT = "shop_storefront";
    public const string PRESENTATION_SHOP_TREASURES = "shop_treasures";

    public const string SHOW_TYPE_ALWAYS_SHOW = "always_show";
    public const string SHOW_TYPE_SHOW_ONCE = "show_once";

    /// <summary>
    /// Negative once the surface window has passed. For example, SurfaceDuration 3600 with a
    /// surface 600000 ms ago gives 3600 - 600 = 3000 s.
    /// </summary>
    public double GetRemainingSurfaceTimeInSeconds()
    {
        double fullDurationInSeconds = (double)SurfaceDuration;
        double currentSurfaceTimeInSeconds = (ServiceLocator.time.projectedServerTimeInMilliseconds - LastSurfaceDateInMS) / 1000.0d;
        return fullDurationInSeconds - currentSurfaceTimeInSeconds;
    }

    /// <summary>
    /// Works back from the discount: 20 percent gives a multiplier of 1 / 0.8 = 1.25, so a 3.99
    /// price becomes 4.9875, rounds to 5 and ends as 4.99. The split symbol defaults to '$' when
    /// CurrencySymbol is empty. A value is produced only if that symbol occurs in FormattedPrice.
    /// </summary>
    public string GetOfferUsualPrice()
    {
        if(DiscountPercentage > 0)
        {
            double multiplier = 1 / ((100 - DiscountPercentage) / 100);

            GameObject purchaseEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(LinkedIap, false);
            if (purchaseEntity != null)
            {
                InAppPurchaseComponent comp = purchaseEntity.GetComponent<InAppPurchaseComponent>();
                if(comp != null && !string.IsNullOrEmpty(comp.FormattedPrice))
                {
                    char symbol = '$';
                    if(!string.IsNullOrEmpty(comp.CurrencySymbol))
                    {
                        if(comp.CurrencySymbol.ToCharArray() != null && comp.CurrencySymbol.ToCharArray().Length > 0)
                        {
                            symbol = comp.CurrencySymbol.ToCharArray()[0];
                        }
                    }
                    string[] parsedArray = comp.FormattedPrice.Split(symbol);
                    if(parsedArray.Length > 1)
                    {
                        double price = comp.Price;
                        double oldPrice = Math.Round((price * multiplier), MidpointRounding.AwayFromZero) - 0.01;
                        return comp.CurrencySymbol + oldPrice.ToString("N2");
                    }
                }
            }
        }
        return string.Empty;
    }
    #endregion

    #region Google Play
    public string iOSLinkedIapId;
    public string AndroidLinkedIapId;
    public string iOSLinkedUsualIapId;
    public string AndroidLinkedUsualIapId;

    #endregion
}
