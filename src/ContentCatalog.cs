/*
 * Builds the game's entity templates from JSON documents. The parameterless Load parses JSON text
 * assets, and the dictionary overload then flattens inheritance. A template that names a parent in
 * "Inherits" waits in a queue until that parent is flattened, then has the parent's Components
 * merged beneath its own. Each flattened template then becomes a GameObject whose components are
 * looked up by name in ComponentRegistry, initialized from their data, stored in EntityTemplates
 * and added to the Index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ContentCatalog
{
    public Dictionary<string, Dictionary<string, object>> m_processedEntities;
    /// <summary>
    /// Maps a template name to its flattened JSON. A child's entry is its own dictionary, changed
    /// in place by the merge.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> FlattenedEntities = new Dictionary<string, Dictionary<string, object>>();
    public Dictionary<string, GameObject> EntityTemplates = new Dictionary<string, GameObject>();
    public EntityTemplateIndex Index;

    /// <summary>
    /// Upper bound on dequeues while flattening. It stops templates whose parent never appears, or
    /// that inherit in a cycle, from being requeued forever.
    /// </summary>
    protected const int MAX_ITERS = 50000;

    public static ContentCatalog Load()
    {
        UnityEngine.Object[] jsonData = Resources.LoadAll("Data/Templates");
        Dictionary<string, Dictionary<string, object>> rawJsonData = new Dictionary<string, Dictionary<string, object>>();


        using (new StopWatch("JSON Parsing"))
        {
            for (int i = 0; i < jsonData.Length; i++)
            {
                // Example: "Base.json" splits into two parts and is parsed, while
                // "Base.json.deflate" gives three parts and "Base" gives one, so both of those are
                // skipped.
                string[] fileSplit = jsonData[i].name.Split('.');

                //The length of the split will be 1 if there is no period
                if (fileSplit.Length == 2) //Must be 2, or else its a file like Base.json.deflate
                {
                    string extention = fileSplit[1];

                    if (extention == "json")
                    {
                        string entityName = jsonData[i].name.Split('.')[0];

                        Dictionary<string, object> data = null;

                        try
                        {
                            // A parse failure, or a root that is not a JSON object, leaves data
                            // null. The null is still stored, and LoadFromRawJson skips it.
                            data = Json.Deserialize(jsonData[i].ToString()) as Dictionary<string, object>;
                        }
                        catch
                        {
                            GameLog.error("Could not parse: entityName = " + entityName);
                        }

                        // Two assets with the same name before the dot overwrite each other here,
                        // and the later one in load order is kept.
                        rawJsonData[entityName] = data;
                    }
                }
            }
        }

        return Load(rawJsonData);
    }

    public static ContentCatalog Load(Dictionary<string, Dictionary<string, object>> RawJsonData)
    {
        ContentCatalog cc = new ContentCatalog();
        cc.LoadFromRawJson(RawJsonData);
        cc.Index.Sleep(); //Don't need this guy telling everyone what's up anymore

        return cc;
    }

    public void LoadFromRawJson(Dictionary<string, Dictionary<string, object>> RawJsonData)
    {
        m_processedEntities = new Dictionary<string, Dictionary<string, object>>();

        //Spool up a game object with the index
        GameObject indexGo = new GameObject("Index");
        // Created before any InitializeEntity call so that each template can be added to it.
        Index = indexGo.AddComponent<EntityTemplateIndex>();

        // To simplify below logic, create a queue of JSON.
        var queue = new Queue<Dictionary<string, object>>();
        foreach (KeyValuePair<string, Dictionary<string, object>> pair in RawJsonData)
        {
            queue.Enqueue(pair.Value);
        }

        using (new StopWatch("MERGE DOWN"))
        {
            GameLog.info("Processing " + queue.Count + " templates");
            int iters = 0;
            // Parents must be flattened before their children, so a child whose parent is not yet
            // in FlattenedEntities goes back to the end of the queue. Example with the queue Sword
            // (inherits Weapon), Weapon (inherits Base), Base: Sword and Weapon are requeued, Base
            // is added, and Sword is requeued again. Then Weapon and finally Sword are merged, for
            // six dequeues in all.
            while (queue.Count > 0)
            {
                iters++;
                if (iters > MAX_ITERS) 
                {
                    GameLog.warn("Max iterations hit , dumping queue contents");
                    while (queue.Count > 0)
                    {
                        var obj = queue.Dequeue();
                        GameLog.warn((obj["Name"] as string) + " was waiting");
                    }
                    throw new System.Exception("MAX ITERATIONS HIT");
                }

                // Dequeue the top to check if its child or not
                var docJson = queue.Dequeue();

                // Skip undefined Json.
                if (docJson == null || !docJson.ContainsKey("Name"))
                    continue;

                // If no parent, just add it and continue.
                if (!docJson.ContainsKey("Inherits"))
                {
                    addFlattenedEntity(docJson);
                    continue;
                }

                // Inherits is declared empty, treat it as parent.
                var parentName = docJson["Inherits"] as string;
                // A non-string Inherits value also comes out null here, so it is treated as a root
                // too.
                if (parentName == null || parentName == string.Empty)
                {
                    addFlattenedEntity(docJson);
                    continue;
                }

                // Process the child.
                if (FlattenedEntities.ContainsKey(docJson["Inherits"] as string))
                {
                    // Parent was already added to processed collection
                    // Merge the parent and child, then add to collection.
                    if (!docJson.ContainsKey("Components"))
                        docJson["Components"] = new Dictionary<string, object>();
                    // Only Components are inherited. The parent is already flattened, so one merge
                    // carries the whole chain of ancestors. The parent is read by its Components
                    // key, so a parent template needs one.
                    recursiveMerge(
                            docJson["Name"] as string,
                            FlattenedEntities[docJson["Inherits"] as string]["Components"] as Dictionary<string, object>,
                            docJson["Components"] as Dictionary<string, object>
                    );
                    addFlattenedEntity(docJson);
                }
                else
                {
                    // Parent hasn't been processed yet, try again later.
                    queue.Enqueue(docJson);
               }
            }
        }

        GameLog.debug("Finished processing total templates " + FlattenedEntities.Keys.Count + " total entities");

        using (new StopWatch("INIT"))
        {
            foreach (KeyValuePair<string, Dictionary<string, object>> pair in FlattenedEntities)
            {
                InitializeEntity(pair.Key, pair.Value);
            }
        }
    }

    /// <summary>
    /// Merges left (the parent) into right (the child) in place, with the child's values winning.
    /// </summary>
    protected void recursiveMerge(string entityTemplateName, Dictionary<string, object> left, Dictionary<string, object> right)
    {
        foreach (KeyValuePair<string, object> kvp in left)
        {
            // A key missing from the child is copied only if its value is a dictionary. It is
            // copied as a deep clone so that later edits to the child do not reach the parent.
            // Missing primitives and lists are not added.
            if (!right.ContainsKey(kvp.Key))
            {
                //Only apply recursion to dictionaries.
                if (kvp.Value is Dictionary<string, object>)
                {
                    right[kvp.Key] = CloneDictionaryCloningValues(kvp.Value as Dictionary<string, object>);
                }
                continue;
            }

            //Skip anything that's null, a primitive or a list.
            if (kvp.Value == null || Util.isPrimitive(kvp.Value) || Util.isPrimitive(right[kvp.Key]) || kvp.Value is List<object> || right[kvp.Key] is List<object>)
                continue;

            // Reached only when both sides hold nested objects, which are then merged key by key
            // at the next level.
            recursiveMerge(entityTemplateName, kvp.Value as Dictionary<string, object>, right[kvp.Key] as Dictionary<string, object>);
        }
    }

    /// <summary>
    /// Deep-copies nested dictionaries and keeps the original comparer. ICloneable values are
    /// copied through Clone. Other values are shared with the original, including
    /// List&lt;object&gt;, which does not implement ICloneable.
    /// </summary>
    public static Dictionary<string, object> CloneDictionaryCloningValues(Dictionary<string, object> original)
    {
        Dictionary<string, object> result = new Dictionary<string, object>(original.Count, original.Comparer);
        foreach (KeyValuePair<string, object> entry in original)
        {
            //Recurse
            if (entry.Value is Dictionary<string, object>) 
            {
                result.Add(entry.Key, CloneDictionaryCloningValues(entry.Value as Dictionary<string, object>));
            }
            else if (entry.Value is ICloneable) 
            {
                result.Add(entry.Key, ((ICloneable) entry.Value).Clone());
            }
            else
            {
                result.Add(entry.Key, entry.Value); // doesn't have to be 'cloned'
            }
        }
        return result;
    }

    protected void addFlattenedEntity(Dictionary<string, object> rawData)
    {
        if (FlattenedEntities.ContainsKey(rawData["Name"] as string))
        {
            // If GameLog.fatal returns, the later template replaces the earlier one below.
            GameLog.fatal("Duplicate entry by name " + rawData["Name"]);
        }
        FlattenedEntities[rawData["Name"] as string] = rawData;
    }

    /// <summary>
    /// Wraps the list as {"Name": entityName, "Components": {"EntityMappings": {"entities":
    /// entityList}}} and builds it like any other template.
    /// </summary>
    protected void generateMappingPrefab(string entityName, List<string> entityList)
    {
        Dictionary<string, object> entityMappings = new Dictionary<string, object>();
        Dictionary<string, object> mappingPrefabOuter = new Dictionary<string, object>();
        Dictionary<string, object> componentPool = new Dictionary<string, object>();

        entityMappings.Add("entities", entityList);
        componentPool.Add("EntityMappings", entityMappings);
        mappingPrefabOuter.Add("Name", entityName);
        mappingPrefabOuter.Add("Components", componentPool);

        InitializeEntity(entityName, mappingPrefabOuter);

    }

    //Generates the game object then loops through each component adding them as specific types
    public void InitializeEntity(string entityName, Dictionary<string, object> entityData)
    {
        GameObject gameObject = new GameObject(entityName);

        //Every god-damn game object gets one of me
        gameObject.AddComponent<JuiceboxGameObjectComponent>();
        // Receives the whole template rather than one component's data, and is added before any
        // other component.
        gameObject.GetComponent<JuiceboxGameObjectComponent>().InitializeComponent(entityName, entityData);

        if (entityData.ContainsKey("Components"))
        {
            //Add each component
            Dictionary<string, object> components = entityData["Components"] as Dictionary<string, object>;

            // NOTE: dictionary is unordered per spec but unity implementationly is in-order.
            foreach (KeyValuePair<string, object> kvp in components)
            {
                //Lookup the hard type for this guy by name in the generated list
                Type componentType = ComponentRegistry.GetComponent(kvp.Key);
                // Null means the name is unregistered or blacklisted, so that component is left
                // off the GameObject.
                if (componentType != null)
                {
                    gameObject.AddComponent(componentType);
                    BaseComponent baseComponent = gameObject.GetComponent(componentType) as BaseComponent;
                    // A registered type that is not a BaseComponent is added but never
                    // initialized. A component whose data is not a JSON object receives null.
                    if (baseComponent != null)
                    {
                        baseComponent.InitializeComponent(entityName, kvp.Value as Dictionary<string, object>);
                    }
                }
            }
        }
        // A later template with the same name replaces the stored GameObject here.
        EntityTemplates[entityName] = gameObject;

        if (Index != null)
        {
            Index.AddEntityTemplate(gameObject);
        }
    }
}
