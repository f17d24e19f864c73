/*
 * Keeps the client-side record of every fixture on the player's base and which tiles they cover.
 * Fixtures are built either from a server payload or from local unit data, and each one is placed
 * through the same steps. Its id goes into Fixtures, its anchor tile goes into PosToIdMap, and
 * every tile of its template footprint is marked in CollisionMap. The placement, move and removal
 * methods must keep these three maps in step. The rest of the class answers queries by scanning
 * Fixtures and looking up each fixture's entity template through ServiceLocator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Map : MonoBehaviour
{
    /// <summary>
    /// Keyed by entity id; entries stay here after RemoveFixtureAtPosition, which only clears the
    /// tile maps.
    /// </summary>
    public Dictionary<string,EntityPersistentData> Fixtures = new Dictionary<string, EntityPersistentData>();
    /// <summary>
    /// Indexed [x][y] and filled only at a fixture's anchor (lowest x, lowest y) tile, not at every
    /// tile it covers; a removed fixture leaves an empty string behind rather than a missing key.
    /// </summary>
    public Dictionary<int, Dictionary<int, string>> PosToIdMap = new Dictionary<int, Dictionary<int, string>>();
    /// <summary>
    /// Indexed [x][y] with one entry per footprint tile, so a 2x3 fixture at (60,0) marks x 60..61
    /// and y 0..2; removal sets entries to false instead of deleting them, so a missing key and
    /// false both mean free.
    /// </summary>
    public Dictionary<int, Dictionary<int, bool>> CollisionMap = new Dictionary<int, Dictionary<int, bool>>(); // holds bool for occupied square

    /// <summary>
    /// All four bounds are inclusive, giving a playable area of x 56..90 and y -14..20.
    /// </summary>
    public int MinTileY = -14;
    public int MinTileX = 56;
    public int MaxTileY = 20;
    public int MaxTileX = 90;

    /// <summary>
    /// Each non-null entry under "Fixtures" becomes an EntityPersistentData keyed by its dictionary
    /// key and is registered in all three maps; entries already present are overwritten, not
    /// cleared first. The optional "Sync" value then shifts blessing start times onto the local
    /// projected server clock.
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> data, bool currUser)
    {
        if(data.ContainsKey("Fixtures"))
        {
            Dictionary<string, object> fixtures = data["Fixtures"] as Dictionary<string, object>;

            foreach(KeyValuePair<string,object> kvp in fixtures)
            {

        // Null fixture values are skipped entirely, so they never reach Fixtures or either tile
        // map.
        if(kvp.Value != null)
        {
                Dictionary<string,object> fixture = kvp.Value as Dictionary<string,object>;
                EntityPersistentData entityData = new EntityPersistentData();
                entityData.EntityId = kvp.Key;
                
                // "Name" and "PersistentData" are read with the indexer, so a fixture missing
                // either key throws and stops the rest of the load.
                entityData.EntityTemplateId = fixture["Name"].ToString();
                entityData.Load(fixture["PersistentData"] as Dictionary<string, object>);
                Fixtures[kvp.Key] = entityData;
                
                // The tile position comes from the loaded persistent data, so Load must run first.
                int tileX = entityData.Fixture.XPos;
                int tileY = entityData.Fixture.YPos;
                
                if(!PosToIdMap.ContainsKey(tileX))
                {
                    PosToIdMap[tileX] = new Dictionary<int, string>();
                }
                
                if(kvp.Value != null)
                {
                PosToIdMap[tileX][tileY] = entityData.EntityId;
                }

                // The footprint size is taken from the template named by the fixture, not from the
                // payload.
                FixtureComponent fc = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityData.EntityTemplateId).GetComponent<FixtureComponent>();
            
                for(int x = 0; x < fc.XSize; x++)
                {
                    for(int y = 0; y < fc.YSize; y++)
                    {
                        if(!CollisionMap.ContainsKey(tileX + x))
                        {
                            CollisionMap[tileX + x] = new Dictionary<int, bool>();
                        }

                        if(kvp.Value != null){
                            CollisionMap[tileX + x][tileY + y] = true;}
                    }
                }
            }



            }
        }

        //------------------------------------------------------------
        // NOTE: Server returns 'Sync' time. get server time difference and adjust times visually to sync with server.
        // This mainly affects Blessing display, which can be thought of
        // as a countdown timer. If those are showing wrong, player may see it go poof before server actually
        // completes/removes blessing. So we work with semi-accurate timedeltas here.
        //------------------------------------------------------------
        if(data.ContainsKey("Sync"))
        {
            // Worked example: with Sync 1000 and BlessBeginTime 900 the blessing is 100 into its
            // run; if the projected server time is 1,005,000 ms it becomes 1005 - 100 = 905,
            // keeping the elapsed time while moving onto the local clock.
            double serverAdjust = Convert.ToDouble(data["Sync"]);
            foreach(string k in Fixtures.Keys)
            {
                if(Fixtures[k].Blessing != null && Fixtures[k].Blessing.BlessBeginTime > 0)
                {
                    double delta = serverAdjust - Fixtures[k].Blessing.BlessBeginTime;
                    Fixtures[k].Blessing.BlessBeginTime = (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000) - delta;
                }
            }
        }
    }

	//------------------------------------------------------------
    // Connected = false situation: populates map from local unit data.
	//------------------------------------------------------------    
	public void loadFromLocalData(List<CombatUnitElement> units)
    {
        // Every unit gets a new fixture built from the template named by unit.Name, with its
        // config attached, and is placed at the unit's own position.
        foreach(CombatUnitElement unit in units)
        {
            EntityPersistentData entityData = new EntityPersistentData();
            GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(unit.Name);
            entityData.Initialize(go);
            entityData.Stats.unitConfig = unit;
            entityData.Fixture.XPos = unit.XPos;
            entityData.Fixture.YPos = unit.YPos;
            if(entityData.Upgrade != null)
            {
                // Local fixtures start at upgrade level 1 when their template carries upgrade
                // data.
                entityData.Upgrade.UpgradeLevel = 1;
            }

            // A fresh GUID per unit means ids differ between calls, even for the same unit list.
            string guid = Guid.NewGuid().ToString();
            entityData.EntityId = guid;

            Fixtures[guid] = entityData;
            Fixtures[guid].EntityTemplateId = unit.Name;

            FixtureComponent fc = go.GetComponent<FixtureComponent>();
            // This also writes the anchor into PosToIdMap, marks the footprint in CollisionMap and
            // stores the entry again under the same id.
            AddFixtureAtPosition(fc, entityData, unit.XPos, unit.YPos);
        }
	}

    #region Fixture mutators
    /// <summary>
    /// Returns false if any footprint tile lies outside the inclusive bounds or is marked true in
    /// CollisionMap. Missing entries and false entries both count as free. The loop does not stop
    /// early, but once canBuild is false it stays false.
    /// </summary>
    public bool CanPlaceFixtureAtPosition(FixtureComponent fc, int tileX, int tileY)
    {
        bool canBuild = true;
        
        // Off map check
        for(int x = 0; x < fc.XSize; x++)
        {
            for(int y = 0; y < fc.YSize; y++)
            {
                // Example: a 2-wide fixture at tileX 89 covers 89 and 90 and passes, while at
                // tileX 90 it reaches 91 > MaxTileX and fails.
                if(x + tileX < MinTileX || x + tileX > MaxTileX || y + tileY < MinTileY || y + tileY > MaxTileY)
                {
                    canBuild = false;
                }
                else if(!CollisionMap.ContainsKey(x + tileX) || !CollisionMap[x + tileX].ContainsKey(tileY + y))
                {
                    canBuild = canBuild && true;
                }
                else if(CollisionMap.ContainsKey(x + tileX) && CollisionMap[x + tileX].ContainsKey(tileY + y))
                {
                    canBuild = canBuild && !CollisionMap[x + tileX][y + tileY];
                }
            }
        }
        
        return canBuild;
    }
    
    /// <summary>
    /// Traced outcomes: an off-map tile sets res false, so the method returns true (occupied). A
    /// tile with no entry sets res true and returns false. A tile with an entry returns its stored
    /// bool.
    /// </summary>
    public bool IsTileOccupied(int tileX, int tileY)
    {
        bool res = true; // assume we are not occupied

        // Off map check
        if(tileX < MinTileX || tileX > MaxTileX || tileY < MinTileY || tileY > MaxTileY)
        {
            res = false;
        }
        else if(!CollisionMap.ContainsKey(tileX) || !CollisionMap[tileX].ContainsKey(tileY))
        {
            res = true;
        }
        else if(CollisionMap.ContainsKey(tileX) && CollisionMap[tileX].ContainsKey(tileY))
        {
            res = !CollisionMap[tileX][tileY];
        }

        return !res;
    }
    
    /// <summary>
    /// Writes the position and marks the footprint without checking bounds or existing occupancy;
    /// CanPlaceFixtureAtPosition is the separate check. The fixture is then stored under
    /// data.EntityId, replacing any entry with that id.
    /// </summary>
    public void AddFixtureAtPosition(FixtureComponent fc, EntityPersistentData data, int tileX, int tileY)
    {
        data.Fixture.XPos = tileX;
        data.Fixture.YPos = tileY;
        
        for(int x = 0; x < fc.XSize; x++)
        {
            for(int y = 0; y < fc.YSize; y++)
            {
                if(!CollisionMap.ContainsKey(x + tileX))
                {
                    CollisionMap[x + tileX] = new Dictionary<int, bool>();
                }
                CollisionMap[x + tileX][y + tileY] = true;
            }
        }
        
        if(!PosToIdMap.ContainsKey(tileX))
        {
            PosToIdMap[tileX] = new Dictionary<int, string>();
        }
        
        PosToIdMap[tileX][tileY] = data.EntityId;
        
        Fixtures[data.EntityId]=data;
    }
    
    /// <summary>
    /// Like AddFixtureAtPosition but for a fixture already in Fixtures. It throws
    /// KeyNotFoundException if entityId is absent and does not touch the tiles it occupied before.
    /// </summary>
    public void SetFixtureAtPosition(FixtureComponent fc, string entityId, int tileX, int tileY)
    {
        Fixtures[entityId].Fixture.XPos = tileX;
        Fixtures[entityId].Fixture.YPos = tileY;
                
        for(int x = 0; x < fc.XSize; x++)
        {
            for(int y = 0; y < fc.YSize; y++)
            {
                if(!CollisionMap.ContainsKey(x + tileX))
                {
                    CollisionMap[x + tileX] = new Dictionary<int, bool>();
                }
                CollisionMap[x + tileX][y + tileY] = true;
            }
        }
        
        if(!PosToIdMap.ContainsKey(tileX))
        {
            PosToIdMap[tileX] = new Dictionary<int, string>();
        }
        
        PosToIdMap[tileX][tileY] = entityId;
    }
    
    /// <summary>
    /// Matches either the exact template id or the template's Inherits value, so a base id finds
    /// every building derived from it.
    /// </summary>
    public bool HasBuilding(string entityTemplate)
    {
        foreach(KeyValuePair<string, EntityPersistentData> kvp in Fixtures)
        {
            if(kvp.Value.EntityTemplateId == entityTemplate ||
               kvp.Value.Inherits == entityTemplate) { return true; }
        }
        return false;
    }
    
    /// <summary>
    /// A move to the current anchor returns early. Otherwise the old footprint is cleared and the
    /// new one marked.
    /// </summary>
    public void MoveFixtureToPosition(FixtureComponent fc, string entityId, int toX, int toY)
    {
        EntityPersistentData ed = Fixtures[entityId];
        
        if(Fixtures[entityId].Fixture.XPos == toX && ed.Fixture.YPos == toY)
        {
            return;
        }
        
        // This must run before SetFixtureAtPosition, because removal reads the stored XPos/YPos to
        // find the old tiles; if the footprints overlap, the shared tiles are freed and then
        // marked again, so they end up occupied.
        RemoveFixtureAtPosition(fc, ed.Fixture.XPos, ed.Fixture.YPos);
        SetFixtureAtPosition(fc, entityId, toX, toY);
    }
    
    /// <summary>
    /// Clears the footprint of whichever fixture is anchored at the given tile and blanks its
    /// anchor entry. The fixture stays in Fixtures. It returns true on every path that does not
    /// throw.
    /// </summary>
    public bool RemoveFixtureAtPosition(FixtureComponent fc, int tileX, int tileY)
    {
        // Throws KeyNotFoundException unless (tileX, tileY) is a recorded anchor; any other tile
        // of a fixture's footprint fails here.
        EntityPersistentData ed = Fixtures[PosToIdMap[tileX][tileY]];
        
        for(int x = 0; x < fc.XSize; x++)
        {
            for(int y = 0; y < fc.YSize; y++)
            {
                CollisionMap[x + ed.Fixture.XPos][y + ed.Fixture.YPos] = false;
            }
        }
        
        // Later lookups see this blank: GetEntityTemplateIdAtPosition then returns null, while
        // GetEntityIdAtPosition returns the empty string itself.
        PosToIdMap[ed.Fixture.XPos][ed.Fixture.YPos] = string.Empty;
        
        return true;
    }
    #endregion
    
    /// <summary>
    /// Does nothing for templates without an UpgradeComponent. Otherwise it re-initialises the
    /// fixture from the target template and then applies the level-specific changes.
    /// </summary>
    public void UpgradeFixtureById(string entityId)
    {
        EntityPersistentData ed = Fixtures[entityId];
        GameObject currentEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(ed.EntityTemplateId);
        
        if(!currentEt.HasComponent<UpgradeComponent>())
        {
            return;
        }
        
        UpgradeComponent upgradeSrc = currentEt.GetComponent<UpgradeComponent>();
        GameObject upgradeEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeSrc.UpgradeEntityTemplateId);
        
        ed.Initialize(upgradeEt);
        
        // This runs after re-initialisation and reaches the same object through
        // Fixtures[entityId], passing both templates so it can compare the old one with the new
        // one.
        UpgradePersistentData(entityId, currentEt, upgradeEt);
        
        Fixtures[entityId] = ed;

        // The gatehouse check uses the template from before the upgrade.
        if(currentEt.Inherits("e_building_gatehouse_base"))
        {
            ServiceLocator.PvpManager.SyncDefense();
        }
    }
    
    /// <summary>
    /// Records the defensive power first so that the gain caused by this upgrade can be reported at
    /// the end.
    /// </summary>
    protected void UpgradePersistentData(string entityId, GameObject et, GameObject upEt)
    {
        int defenseRating = GameState.Player.GetDefensivePower();

        if (et.GetComponent<JuiceboxGameObjectComponent>().Inherits == "e_building_guildhall_base") {
            // Reports the level from before the increment below.
            ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.STRONGHOLD_LEVEL, 1, Fixtures[entityId].Upgrade.UpgradeLevel);
        }
        
        Fixtures[entityId].Upgrade.UpgradeLevel++;
        
        // A cauldron whose old template produced something has its production reset, so nothing
        // carries over across the upgrade.
        if(Fixtures[entityId].Cauldron != null && et.HasComponent<CauldronComponent>())
        {
            Fixtures[entityId].Cauldron.CurrentlyProducing = string.Empty;
            Fixtures[entityId].Cauldron.ProductionStart = 0;
        }
        
        // The player's initial hero is placed into the upgraded storage only once. A zero
        // StorageTimestamp marks it as not yet stored, and a match needs the new storage label to
        // be in the hero template's labels.
        if(Fixtures[entityId].Storage != null && !string.IsNullOrEmpty(GameState.Player.InitialHero))
        {
            string heroId = GameState.Player.InitialHero;
            EntityPersistentData heroData = GameState.Player.Heroes[heroId];

            if(heroData.Stats.StorageTimestamp == 0)
            {
                GameObject heroET = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
                StatisticsComponent stats = heroET.GetComponent<StatisticsComponent>();

                if(upEt.HasComponent<StorageComponent>() &&
                   stats.Labels.Contains(upEt.GetComponent<StorageComponent>().Label))
                {
                    Fixtures[entityId].Storage.Residents.Add(heroId);
                    // Setting timestamp to avoid adding more
                    GameState.Player.Heroes[heroId].Stats.StorageTimestamp = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000;

                    StoreInitialHeroTransaction t = new StoreInitialHeroTransaction(entityId, heroId);
                    t.queue();
                }
            }
        }

        // Hospital and war college registration depends on the new template and is skipped if the
        // id is already registered, so repeated upgrades do not register twice.
        if(upEt.HasComponent<HospitalComponent>())
        {

            if (!ServiceLocator.HospitalManager.IsRegistered(entityId))
            {
                ServiceLocator.HospitalManager.RegisterHospital(entityId);
            }

        }

        if(upEt.HasComponent<PvpCraftingComponent>() && !ServiceLocator.PvpCraftingManager.IsRegistered(entityId))
        {
            ServiceLocator.PvpCraftingManager.RegisterWarCollege(entityId);
        }

        Fixtures[entityId].Upgrade.UpgradeCompleteTime = 0;

        int currentDefenseRating = GameState.Player.GetDefensivePower();
        // Example: a power of 120 before and 150 after tracks a gain of 30; no change or a drop
        // tracks nothing.
        if (currentDefenseRating - defenseRating > 0) {
            ServiceLocator.EventManager.Track("e_resource_power", currentDefenseRating - defenseRating, "");
        }
    }
    
    /// <summary>
    /// Returns null if nothing is anchored at the tile, the anchor was blanked by removal, or the
    /// id is no longer in Fixtures.
    /// </summary>
    public string GetEntityTemplateIdAtPosition(int tileX, int tileY)
    {
        if(!PosToIdMap.ContainsKey(tileX) || !PosToIdMap[tileX].ContainsKey(tileY) || string.IsNullOrEmpty(PosToIdMap[tileX][tileY]))
        {
            return null;
        }
        
        string entityId = PosToIdMap[tileX][tileY];

        if(!Fixtures.ContainsKey(entityId)){return null;}
        
        return Fixtures[entityId].EntityTemplateId;
    }
    
    /// <summary>
    /// Only checks key presence, so a tile blanked by removal yields the empty string instead of
    /// null.
    /// </summary>
    public string GetEntityIdAtPosition(int tileX, int tileY)
    {
        if(!PosToIdMap.ContainsKey(tileX) || !PosToIdMap[tileX].ContainsKey(tileY))
        {
            return null;
        }

        return PosToIdMap[tileX][tileY];
    }
    
    /// <summary>
    /// Rebuilds the full list by scanning Fixtures on each read.
    /// </summary>
    public int CurrentlyUpgradingCount
    {
        get { return CurrentlyUpgradingIds.Count; }
    }
    
    public List<string> CurrentlyUpgradingIds
    {
        get
        {
            List<string> res = new List<string>();
            
            foreach(KeyValuePair<string,EntityPersistentData> kvp in Fixtures)
            {
                if(kvp.Value.Upgrade != null && kvp.Value.Upgrade.IsUpgrading())
                {
                    res.Add(kvp.Key);
                }
            }
            
            return res;
        }
    }
    
    public List<EntityPersistentData> GetFixturesByEntityTemplateId(string entityTemplateId)
    {
        List<EntityPersistentData> res = new List<EntityPersistentData>();
        
        foreach(KeyValuePair<string, EntityPersistentData> kvp in Fixtures)
        {
            if(kvp.Value.EntityTemplateId == entityTemplateId)
            {
                res.Add(kvp.Value);
            }
        }
        
        return res;
    }
    
    /// <summary>
    /// Only fixtures with harvest data count, and the resource is matched against the template's
    /// HarvestComponent.
    /// </summary>
    public List<EntityPersistentData> GetHarvestPointsForResource(string resource)
    {
        List<EntityPersistentData> res = new List<EntityPersistentData>();
        foreach(KeyValuePair<string, EntityPersistentData> kvp in Fixtures)
        {
            if(kvp.Value.Harvest != null)
            {
                HarvestComponent hc = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId).GetComponent<HarvestComponent>();
                if(hc != null && hc.HarvestResource == resource)
                {
                    res.Add(kvp.Value);
                }
            }
        }
        
        return res;
    }

    public List<EntityPersistentData> GetProtectorsForResource(string resource)
    {
        List<EntityPersistentData> res = new List<EntityPersistentData>();
        foreach(KeyValuePair<string, EntityPersistentData> kvp in Fixtures)
        {
            ResourceProtectionComponent hc = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId).GetComponent<ResourceProtectionComponent>();
            if(hc != null)
            {
                // Only these two resource ids are recognised; any other id returns an empty list.
                if((resource == "e_resource_upgradematerials" && hc.MaterialsProtected > 0) ||
                    (resource == "e_resource_coin" && hc.CoinProtected > 0))
                {
                    res.Add(kvp.Value);
                }
            }
        }
        
        return res;
    }
    
    /// <summary>
    /// Returns the first fixture whose storage residents include the id, in the dictionary's
    /// enumeration order, or null if none do.
    /// </summary>
    public EntityPersistentData GetFixtureWithHero(string entityId)
    {
        foreach(KeyValuePair<string, EntityPersistentData> kvp in Fixtures)
        {
            if(kvp.Value.Storage != null && kvp.Value.Storage.Residents.Contains(entityId))
            {
                return kvp.Value;
            }
        }
        
        return null;
    }
    
    public EntityPersistentData GetTrainPointForHero(string entityId)
    {
        if(GameState.Player.Heroes.ContainsKey(entityId))
        {
            return GetTrainPointForEntityTemplateId(GameState.Player.Heroes[entityId].EntityTemplateId);
        }
        
        return null;
    }
    
    /// <summary>
    /// Picks the first training building whose primary attribute matches the hero template's. It
    /// iterates GameState.Map's fixtures rather than this instance's.
    /// </summary>
    public EntityPersistentData GetTrainPointForEntityTemplateId(string entityTemplateId)
    {
        GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        StatisticsComponent stats = et.GetComponent<StatisticsComponent>();
        foreach(KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures)
        {
            HeroTrainComponent htc = kvp.Value.EntityTemplate.GetComponent<HeroTrainComponent>();
            if(htc != null && htc.PrimaryAttribute == stats.PrimaryAttribute)
            {
                return kvp.Value;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Rebuilt on every read; entries are the live objects from Fixtures.
    /// </summary>
    public List<EntityPersistentData> TrainingBuildings
    {
        get
        {
            List<EntityPersistentData> res = new List<EntityPersistentData>();
            
            foreach(string kvp in Fixtures.Keys)
            {
                if(Fixtures[kvp].EntityTemplate.GetComponent<HeroTrainComponent>() != null)
                {
                    res.Add(Fixtures[kvp]);
                }
            }
            
            return res;
        }
    }

    public List<EntityPersistentData> WarColleges
    {
        get
        {
            List<EntityPersistentData> res = new List<EntityPersistentData>();
            
            foreach(string kvp in Fixtures.Keys)
            {
                if(Fixtures[kvp].PvpCrafting != null)
                {
                    res.Add(Fixtures[kvp]);
                }
            }
            
            return res;
        }
    }


    public List<EntityPersistentData> DefenseBuildings
    {
        get
        {
            List<EntityPersistentData> res = new List<EntityPersistentData>();
            
            foreach(string key in Fixtures.Keys)
            {
                if(Fixtures[key].Defensive != null)
                {
                    res.Add(Fixtures[key]);
                }
            }
            
            return res;
        }
    }

    public EntityPersistentData Embassy
    {
        get
        {
            foreach(string key in Fixtures.Keys)
            {
                // Matches by substring, so any template id containing this text qualifies, and the
                // first one found is returned.
                if(Fixtures[key].EntityTemplateId.Contains("e_building_embassy"))
                {
                    return Fixtures[key];
                }
            }
            
            return null;
        }
    }
    
    /// <summary>
    /// Adds up each fixture's power as computed by its template's StatisticsComponent, truncating
    /// each value to int before summing; fixtures without statistics add nothing.
    /// </summary>
    public int GetTotalDefensePower()
    {
        int power = 0;
        foreach(KeyValuePair<string, EntityPersistentData> kvp in Fixtures)
        {
            GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId);
            if(et.GetComponent<StatisticsComponent>() != null)
            {
                power += (int) et.GetComponent<StatisticsComponent>().GetPower(kvp.Value);
            }
        }
        return power;
    }
}
