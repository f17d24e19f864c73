using UnityEngine;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
using UnityEditor;
#endif

public delegate void TemplatesLoadedHandler();

public class EntityTemplateManager {
    public Boolean TemplatesLoaded = false;

    public Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();

    public GameObject CMSRoot;

    public EntityTemplateIndex Index;

    public event TemplatesLoadedHandler onTemplatesLoaded;

    protected CompositeBundle EntityTemplateBundle;
    
    public void loadTemplatesFromPrefab() {
        if (GameConstants.PARSE_ENTITY_TEMPLATES) {
            checkForLocalCatalog();
            entityLoadComplete();
        } else {
            EntityTemplateBundle = new CompositeBundle();
            EntityTemplateBundle.bundleName = "GameData";
            EntityTemplateBundle.Load(onBundleLoaded);
        }
    }

    protected void checkForLocalCatalog() {

        Boolean foundChild = false;

        var prefabsRoot = GameObject.Find("Prefabs");

        if (prefabsRoot != null)
        {
            foreach (Transform transform in prefabsRoot.transform)
            {
                if (transform.gameObject.name == "Catalog")
                {
                    foundChild = true;
                    foreach (Transform categoryTransform in transform)
                    {
                        var category = categoryTransform.gameObject;
                        if (category.name == "Index")
                        {
                            Index = category.GetComponent<EntityTemplateIndex>();
                            Index.WakeUp();
                        }
                        else
                        {
                            foreach (Transform entity in category.transform)
                            {
                                Templates[entity.gameObject.name] = entity.gameObject;
                            }
                        }
                    }
                }
            }
        }
        if (!foundChild)
        {
            loadFromLocalCatalog();
        }
    }

    public void loadSceneCachedCatalog() {

    }

    public string GetStatsId(string entityTemplateId) {
        var numberedEntity = getEntityTemplateByName(entityTemplateId, true);
        if (numberedEntity != null)
        {
            var statsId = numberedEntity.GetComponent<JuiceboxGameObjectComponent>().StatsId;
            if (!string.IsNullOrEmpty(statsId)) {
                return statsId;
            }
        }
        return entityTemplateId;
    }



    public GameObject loadFromLocalCatalog()
    {
        var catalog = ContentCatalog.Load();

        var root = new GameObject("Catalog");
        var achievementsFolder = new GameObject("Achievements");
        achievementsFolder.transform.parent = root.transform;

        var buildingsFolder = new GameObject("Buildings");
        buildingsFolder.transform.parent = root.transform;

        var collectionsFolder = new GameObject("Collections");
        collectionsFolder.transform.parent = root.transform;

        var combatFolder = new GameObject("Combat");
        combatFolder.transform.parent = root.transform;

        var consumableFolder = new GameObject("Consumables");
        consumableFolder.transform.parent = root.transform;

        var essenceFolder = new GameObject("Essence");
        essenceFolder.transform.parent = root.transform;

        var eventsFolder = new GameObject("Events");
        eventsFolder.transform.parent = root.transform;

        var fixturesFolder = new GameObject("Fixtures");
        fixturesFolder.transform.parent = root.transform;

        var formationsFolder = new GameObject("Formations");
        formationsFolder.transform.parent = root.transform;

        var fxFolder = new GameObject("Fx");
        fxFolder.transform.parent = root.transform;

        var heroesFolder = new GameObject("Heroes");
        heroesFolder.transform.parent = root.transform;

        var iapFolder = new GameObject("IAP");
        iapFolder.transform.parent = root.transform;

        var shopFolder = new GameObject("Shop");
        shopFolder.transform.parent = root.transform;

        var itemsFolder = new GameObject("Items");
        itemsFolder.transform.parent = root.transform;

        var lootFolder = new GameObject("Loot");
        lootFolder.transform.parent = root.transform;

        var narrativeFolder = new GameObject("Narrative");
        narrativeFolder.transform.parent = root.transform;

        var questsFolder = new GameObject("Quests");
        questsFolder.transform.parent = root.transform;

        var resourceFolder = new GameObject("Resources");
        resourceFolder.transform.parent = root.transform;

        var systemFolder = new GameObject("System");
        systemFolder.transform.parent = root.transform;

        var traitsFolder = new GameObject("Traits");
        traitsFolder.transform.parent = root.transform;

        var otherFolder = new GameObject("Other");
        otherFolder.transform.parent = root.transform;

        // iterate these objects into their respective folders
        foreach (var kvp in catalog.EntityTemplates) {
            
            var entity = kvp.Value;

            JuiceboxGameObjectComponent entityJB = entity.GetComponent<JuiceboxGameObjectComponent>();
            var entityName = entityJB.EntityTemplateId;

            Templates[entityName] = entity;

            GameObject folder = otherFolder;
            if (entityJB.Tags.Contains("system")) { folder = systemFolder; } else if (entityJB.Tags.Contains("hero")) { folder = heroesFolder; }

            if (entityJB.Tags.Contains("item")) { folder = itemsFolder; } else if (entityJB.Tags.Contains("building")) { folder = buildingsFolder; } else if (entityJB.Tags.Contains("achievement")) { folder = achievementsFolder; } else if (entityJB.Tags.Contains("consumable")) { folder = consumableFolder; } else if (entityJB.Tags.Contains("fx")) { folder = fxFolder; } else if (entityJB.Tags.Contains("iap")) { folder = iapFolder; } else if (entityJB.Tags.Contains("shop")) {
                folder = iapFolder;
            } else if (entityJB.Tags.Contains("loot")) { folder = lootFolder; } else if (entityJB.Tags.Contains("quest")) { folder = questsFolder; } else if (entityJB.Tags.Contains("narrative")) { folder = narrativeFolder; } else if (entityJB.Tags.Contains("resource")) { folder = resourceFolder; } else if (entityJB.Tags.Contains("essence")) { folder = essenceFolder; } else if (entityJB.Tags.Contains("fixture")) { folder = fixturesFolder; } else if (entityJB.Tags.Contains("trait")) { folder = traitsFolder; } else if (entityJB.Tags.Contains("collection")) { folder = collectionsFolder; } else if (entityJB.Tags.Contains("combat")) {
                folder = combatFolder;
            } else if (entityJB.Tags.Contains("formation")) { folder = formationsFolder; }


            entity.transform.parent = folder.transform;

            entity.SetActive(false);
        }

        Index = catalog.Index;
        Index.gameObject.transform.parent = root.transform;
        Index.gameObject.name = "Index";
        Index.WakeUp();

        return root;
    }

    void onBundleLoaded(CompositeBundle bundle) {
        var baseEntity = (GameObject)EntityTemplateBundle.GetGameObject("EntityIndex");
        if (baseEntity != null) {
            Index = baseEntity.GetComponent<EntityTemplateIndex>();
            Index.WakeUp();
            baseEntity.hideFlags = HideFlags.HideInHierarchy;
            if (GameConstants.ENABLE_BAKED_CONTENT) {
                resolveBakedCatalog();
            }
            entityLoadComplete();
        } else {
            GameLog.error("Can't get base entity or entity index. Have you generated the entities yet? Honorbound -> Generate Entities");
            Application.Quit();
        }
    }

    protected void resolveBakedCatalog() {
        var prefabsRoot = GameObject.Find("Prefabs");

        if (prefabsRoot != null) {
            foreach (Transform transform in prefabsRoot.transform) {
                if (transform.gameObject.name == "Catalog") {
                    foreach (Transform categoryTransform in transform) {
                        var category = categoryTransform.gameObject;
                        if (category.name == "Index") { }
                        else {
                            foreach (Transform entity in category.transform) {
                                if (!MasterTuningComponent.Instance.BakedContentInvalidations.Contains(entity.gameObject.name)) {
                                    Templates[entity.gameObject.name] = entity.gameObject;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    protected void preloadKeyEntityTemplates() {
        // These are heavily used in the codebase, let's just cache them.
        getEntityTemplateByName("e_resource_coin", false);
        getEntityTemplateByName("e_resource_ember", false);
        getEntityTemplateByName("e_resource_energy", false);
        getEntityTemplateByName("e_resource_energy_capacity", false);
        getEntityTemplateByName("e_resource_energy_regen", false);
        getEntityTemplateByName("e_resource_library_capacity", false);
        getEntityTemplateByName("e_resource_premium", false);
        getEntityTemplateByName("e_resource_pvp_energy", false);
        getEntityTemplateByName("e_resource_pvp_energy_capacity", false);
        getEntityTemplateByName("e_resource_pvp_energy_regen", false);
    }

    public void loadAllTemplates() {
        UnityEngine.Object[] templates = Resources.LoadAll("Data/Templates/Prefab");
        for (int i = 0; i < templates.Length; i++) {
            if (templates[i] is GameObject) {
                getEntityTemplateByName(templates[i].name, false);
            }
        }
    }

    public void destroyLoadedTemplates() {
        foreach (var kvp in Templates) {
            MonoBehaviour.DestroyImmediate(kvp.Value);
        }
        Templates = new Dictionary<string, GameObject>();
    }

    public string getReplacementTemplateId(Dictionary<string, object> cardDict) {
        if (cardDict != null && cardDict.ContainsKey("persistentData")) {
            Dictionary<string, object> persistentData = DictionaryExtensions.GetSubtree(cardDict, "persistentData");
            if (persistentData != null && persistentData.ContainsKey("LevelUp")) {
                Dictionary<string, object> persistentLevelUpData = DictionaryExtensions.GetSubtree(persistentData, "LevelUp");
                if (persistentLevelUpData != null && persistentLevelUpData.ContainsKey("currentLevel")) {
                    int currentLevel = Convert.ToInt32(persistentLevelUpData["currentLevel"]);
                    if (currentLevel > 69) {
                        return "e_1001_olegmarshgoblin_kni_l1_1";
                    } else if (currentLevel > 49) {
                        return "e_5002_havenhuman_clr_r2_1";
                    } else if (currentLevel > 29) {
                        return "e_7009_runewoodhuman_arc_u2_1";
                    }
                }
            }
        }

        // This is the most basic unit.
        return "e_9014_rimeholmhuman_war_c1_1";
    }

    public GameObject loadEntityFromPersistentRepresentation(Dictionary<string, object> data) {
        var entity = createEntityByName(data["Name"] as string);
        if (entity == null) {
            return null;
        }
        
        var jb = entity.GetComponent<JuiceboxGameObjectComponent>();
        jb.LoadPersistentData(data);
        
        foreach (var component in entity.GameComponents()) {
            (component as BaseComponent).OnLoadedFromPersistentData();
        }

        entity.name = entity.GetEntityId();

        return entity;
    }

    public GameObject getEntityTemplateByName(string entityName, Boolean suppressError = false) {
        if (!Templates.ContainsKey(entityName)) {
            var entity = createEntityByName(entityName, suppressError);
            if (entity == null) {
                return null;
            }
            Templates[entityName] = entity;
        }

        return Templates[entityName];
    }

    // If you want a new instance of a template-based entity, use this over getEntityTemplateByName()
    public GameObject createEntityByName(string entityName, Boolean suppressError = false) {
        Object entityBase = null;
        if (GameConstants.PARSE_ENTITY_TEMPLATES) {
            if (Templates.ContainsKey(entityName)) {
                entityBase = Templates[entityName];
            }
        } else {
            if (Templates.ContainsKey(entityName)) {
                entityBase = Templates[entityName];
            } else {
                entityBase = EntityTemplateBundle.GetGameObject(entityName);
            }
        }

        if (entityBase == null) {
            if (!suppressError) {
                GameLog.warn("Couldn't find an entity id'd by " + entityName);
            }
            return null;
        }

        var entity = Object.Instantiate(entityBase) as GameObject;
        if (entity == null) {
            GameLog.error("Found entity: " + entityName + ", but Instantiate() failed");
            return null;
        }
        entity.SetActive(false);

        if (GameConstants.HIDE_ENTITY_TEMPLATES) {
            entity.hideFlags = HideFlags.HideInHierarchy;
        }

        entity.GetComponent<JuiceboxGameObjectComponent>().OnNewEntity();
        foreach (var component in entity.GameComponents()) {
            if (!(component is JuiceboxGameObjectComponent)) {
                (component as BaseComponent).OnNewEntity();
            }
        }
        return entity;
    }

    protected void entityLoadComplete() {
        TemplatesLoaded = true;
        if (onTemplatesLoaded != null) {
            onTemplatesLoaded();
        }
    }

    public void initializeEntityTemplate(GameObject entity, string entityName, Dictionary<string, object> entityData) {
        initializeEntityTemplate(entity, entityName, entityData, Index);
    }

    public void LoadLiveContent(Dictionary<string, object> response) {
        int seasons = 0;
        int entityTotals = 0;

        if (response.ContainsKey("Data")) {
            Dictionary<string, object> data = response["Data"] as Dictionary<string, object>;

            if (data != null) {
                foreach (var kvp in data) {
                    var seasonId = kvp.Key;
                    Dictionary<string, object> season = kvp.Value as Dictionary<string, object>;

                    if (season != null) {
                        var startTime = Convert.ToInt64(season["StartTime"]);
                        var endTime = Convert.ToInt64(season["EndTime"]);
                        var type = season["type"] as string;
                        var contents = season["contents"] as Dictionary<string, object>;

                        if (contents != null) {
                            seasons++;
                            foreach (var entityKvp in contents) {
                                Dictionary<string, object> entityData = entityKvp.Value as Dictionary<string, object>;
                                if (entityData != null) {
                                    LoadRuntimeEntity(entityData, (int)startTime, (int)endTime);
                                    entityTotals++;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void initializeEntityTemplate(GameObject entity, string entityName, Dictionary<string, object> entityData, EntityTemplateIndex Index) {
        entity.AddComponent<JuiceboxGameObjectComponent>();
        entity.GetComponent<JuiceboxGameObjectComponent>().InitializeComponent(entityName, entityData);
        if (entityData.ContainsKey("components")) {
            Dictionary<string, object> components = entityData["components"] as Dictionary<string, object>;
            foreach (var kvp in components) {
                Type componentType = ComponentRegistry.GetComponent(kvp.Key);
                if (componentType != null) {
                    entity.AddComponent(componentType);
                    BaseComponent component = entity.GetComponent(componentType) as BaseComponent;
                    if (component != null) {
                        component.InitializeComponent(entityName, kvp.Value as Dictionary<string, object>);
                    }
                }
            }
        }
        AddEntityTemplate(entity, entityName);
    }

    public void LoadRuntimeEntity(Dictionary<string, object> entityData, int startTime, int endTime) {
        if (entityData.ContainsKey("Name")) {
            string entityName = entityData["Name"] as string;
            GameObject entity = new GameObject(entityName);
            entity.AddComponent<JuiceboxGameObjectComponent>();
            entity.GetComponent<JuiceboxGameObjectComponent>().InitializeComponent(entityName, entityData);
            if (entityData.ContainsKey("Components")) {
                Dictionary<string, object> components = entityData["Components"] as Dictionary<string, object>;
                foreach (var kvp in components) {
                    Type componentType = ComponentRegistry.GetComponent(kvp.Key);
                    if (componentType != null) {
                        entity.AddComponent(componentType);
                        BaseComponent component = entity.GetComponent(componentType) as BaseComponent;
                        if (component != null) {
                            component.InitializeComponent(entityName, kvp.Value as Dictionary<string, object>);
                        }
                    }
                }
            }
            TimedContentComponent timer = entity.AddComponent<TimedContentComponent>();
            timer.StartTime = startTime;
            timer.EndTime = endTime;

            Templates[entityName] = entity;
            if (CMSRoot == null) {
                CMSRoot = new GameObject("CMS Content");
            }
            entity.transform.parent = CMSRoot.transform;
            if (Index != null) {
                Index.AddEntityTemplate(entity);
            }
        }
    }

    public bool IsEntityTemplateActive(string entityTemplateId) {
        GameObject entityTemplate = getEntityTemplateByName(entityTemplateId);

        if (entityTemplate == null) {
            return false;
        }

        if (entityTemplate.HasComponent<TimedContentComponent>()) {
            TimedContentComponent timer = entityTemplate.GetComponent<TimedContentComponent>();

            if (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= timer.StartTime &&
               ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d <= timer.EndTime) {
                return true;
            }

            return false;
        }

        return true;
    }

    public void AddEntityTemplate(GameObject entity, string entityName) {
        Templates[entityName] = entity;
        if (Index != null) {
            Index.AddEntityTemplate(entity);
        }
    }

    public static void populateBakedCatalog() {
        var prefabsRoot = GameObject.Find("Prefabs");

        if (prefabsRoot != null) {
            GameObject.DestroyImmediate(prefabsRoot);
        }

        prefabsRoot = new GameObject("Prefabs");

        ContentCatalog catalog = ContentCatalog.Load();

        var catalogRoot = new GameObject("Catalog");
        catalogRoot.transform.parent = prefabsRoot.transform;

        List<string> categories = new List<string>();
        categories.Add("quest");

        Dictionary<string, GameObject> categoryObjects = new Dictionary<string, GameObject>();

        foreach (string key in categories) {
            GameObject gameObject = new GameObject(key);
            gameObject.transform.parent = catalogRoot.transform;

            categoryObjects[key] = gameObject;
        }

        // iterate these objects into their respective categories
        foreach (var kvp in catalog.EntityTemplates) {

            var entity = kvp.Value;

            JuiceboxGameObjectComponent entityJB = entity.GetComponent<JuiceboxGameObjectComponent>();

            GameObject catObj = null;
            foreach (string key in categories) {
                if (entityJB.Tags.Contains(key)) {
                    catObj = categoryObjects[key];
                    break;
                }
            }

            if (catObj != null) {
                entity.hideFlags = HideFlags.None;
                entity.transform.parent = catObj.transform;

                entity.SetActive(false);
            }
        }
    }
}
