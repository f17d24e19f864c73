/*
 * Builds the shop's shelves, specials and bundles from configuration data. Each key under
 * "Shelves" becomes a ShelfData of entries. Entries carrying "Special" are also recorded as
 * SpecialData with their item id. Three named shelves may supply category version numbers. Each
 * "Bundles" dictionary contributes one ShopBundle per key, mapping bundle type to id.
 */
using System.Collections.Generic;

public class ShopConfigurationComponent : BaseComponent
{
    /// <summary>
    /// Matched against the keys under "Shelves" to decide which category version a shelf supplies.
    /// </summary>
    public const string SHELF_BUILDINGS = "Buildings";
    public const string SHELF_TREASURES = "Treasure";
    public const string SHELF_DEFENSE = "Defense";
    public const string STOREFRONT = "StoreFront";

    public List<SpecialData> Specials;
    public List<ShelfData> Shelves;
    public List<ShopBundle> Bundles;
    public int ShopItemCategoryVersion;
    public int ShopGearCategoryVersion;
    public int ShopTreasureCategoryVersion;
    public int ShopHeroCategoryVersion;
    public int ShopStoreFrontCategoryVersion;
    /// <summary>
    /// All three lists are recreated here, so re-initializing replaces earlier contents.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        Bundles = new List<ShopBundle>();
        Shelves = new List<ShelfData>();
        Specials = new List<SpecialData>();

        // Shelves
        if (componentData.ContainsKey("Shelves"))
        {
            var shelves = componentData.GetSubtree("Shelves");
            foreach (var shelfName in shelves.Keys)
            {
                var shelfData = new ShelfData();
                shelfData.ShelfName = shelfName;
                shelfData.Contents = new List<EntryData>();

                var shelf = shelves.GetSubtree(shelfName);
                if (shelf.ContainsKey("Contents"))
                {
                    var shelfContents = shelf["Contents"] as List<object>;
                    foreach (var entry in shelfContents)
                    {
                        var entryList = entry as Dictionary<string, object>;
                        if (entryList != null)
                        {
                            var data = new EntryData();
                            if (entryList.ContainsKey("Item"))
                            {
                                data.EntityId = entryList["Item"].ToString();
                            }
                            if (entryList.ContainsKey("NewTime"))
                            {
                                data.NewTime = entryList["NewTime"].ToString();
                            }
                            if(entryList.ContainsKey("Special")) {
                                var special = new SpecialData();
                                special.EntityId = data.EntityId;
                                if(entryList.ContainsKey("Special")) {
                                    special.Special = entryList["Special"].ToString();
                                }
                                if(entryList.ContainsKey("ExpireTime")) {
                                    special.ExpireTime = entryList["ExpireTime"].ToString();
                                }
                                Specials.Add(special);
                            }

                            shelfData.Contents.Add(data);
                        }
                    }
                }

                if (shelfName == SHELF_BUILDINGS && shelves.GetSubtree(shelfName).ContainsKey("ShopItemCategoryVersion"))
                {
                    ShopItemCategoryVersion = System.Convert.ToInt32(shelves.GetSubtree(shelfName)["ShopItemCategoryVersion"]);
                }
                if (shelfName == SHELF_TREASURES && shelves.GetSubtree(shelfName).ContainsKey("ShopTreasureCategoryVersion"))
                {
                    ShopTreasureCategoryVersion = System.Convert.ToInt32(shelves.GetSubtree(shelfName)["ShopTreasureCategoryVersion"]);
                }
                if (shelfName == SHELF_DEFENSE && shelves.GetSubtree(shelfName).ContainsKey("ShopGearCategoryVersion"))
                {
                    ShopGearCategoryVersion = System.Convert.ToInt32(shelves.GetSubtree(shelfName)["ShopGearCategoryVersion"]);
                }
                Shelves.Add( shelfData );
            }
        }

        // Bundles
        if (componentData.ContainsKey("Bundles"))
        {
            var bundles = componentData["Bundles"] as List<object>;
            foreach (var bundle in bundles)
            {
                var bundleList = bundle as Dictionary<string, object>;
                if (bundleList != null)
                {
                    foreach (var bundleType in bundleList.Keys)
                    {
                        var data = new ShopBundle();
                        data.BundleType = bundleType;
                        data.BundleId = bundleList[bundleType] as string;
                        
                        Bundles.Add(data);
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Returns the last shelf with the name if several match, or null if none.
    /// </summary>
    public ShelfData GetShelfData(string shelfName)
    {
        ShelfData result = null;
        foreach (var shelf in Shelves)
        {
            if (shelf.ShelfName == shelfName)
            {
                result = shelf;
            }
        }
        return result;
    }

    public List<SpecialData> GetSpecialsData()
    {
        return Specials;
    }

    /// <summary>
    /// A later bundle of the same type overwrites an earlier one; two "Gold" bundles leave only the
    /// second id.
    /// </summary>
    public Dictionary<string, string> GetBundlesRequired()
    {
        var result = new Dictionary<string, string>();
        foreach (var bundle in Bundles)
        {
            result[bundle.BundleType] = bundle.BundleId;
        }
        return result;
    }
}

[System.Serializable]
public class ShopBundle
{
    public string BundleId;
    public string BundleType;
}

[System.Serializable]
public class ShelfData
{
    public string ShelfName;
    public List<EntryData> Contents;
}

[System.Serializable]
public class SpecialData
{
    public string EntityId;
    public string Special;
    public string ExpireTime;
}
