/*
 * Lets the player flip through a fixed set of nine debris templates and previews the selected one.
 * Init must run before anything else, because Fixtures is null until it does. The left and right
 * callbacks move the index with wraparound and then rebuild the preview.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapExplorationHUD : MonoBehaviour
{
    public GameObject FixtureContainer;

    /// <summary>
    /// Holds template objects, not scene instances; UpdateAsset looks each one up again by its
    /// template id.
    /// </summary>
    private GameObject[] Fixtures;
    private int FixtureIndex = 0;

	#region Public Methods
	public void Init()
	{
		var temp = new List<GameObject>();
		temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_tree_01"));
        temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_tree_02"));
        temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_tree_03"));
        temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_tree_05"));
        temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_rock_01"));
        temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_rock_02"));
        temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_rock_03"));
        temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_rock_04"));
        temp.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_debris_treegroup_03"));
        Fixtures = temp.ToArray();

        UpdateAsset();
	}

    public GameObject SelectedAsset
    {
        get { return Fixtures[FixtureIndex];}
    }
	#endregion

	#region UI Callbacks
    public void OnRightClick()
    {
        // Moving right from the last entry wraps to the first, so with nine entries index 8 goes
        // to 0.
        if (FixtureIndex == Fixtures.Length - 1)
        {
            FixtureIndex = 0;
        }
        else
        {
            FixtureIndex++;
        }
        UpdateAsset();
    }
    
    public void OnLeftClick()
    {        
             
        // Moving left from the first entry wraps to the last, so index 0 goes to 8.
        if (FixtureIndex == 0)
        {
           FixtureIndex = Fixtures.Length - 1;
        }
        else
        {
            FixtureIndex--;
        }
        UpdateAsset();
	}

    private void UpdateAsset()
    {
        string et = Fixtures[FixtureIndex].GetEntityTemplateId();
        GameLog.warn("Showing " + et);

        GameObject fixtureET = ServiceLocator.EntityTemplates.getEntityTemplateByName(et);
        FixtureComponent fixtureComponent = fixtureET.GetComponent<FixtureComponent>();
        AssetComponent fasc = fixtureET.GetComponent<AssetComponent>();

        // Old previews are always cleared. A new one is created only for fixtures marked
        // DepthSort, so other fixtures leave the container empty.
        FixtureContainer.DestroyAllChildren();
        if (fixtureComponent.DepthSort)
        {
            GameObject fixture = ServiceLocator.ResourceCache.FetchPrefabFromDisk(fasc.Fixture);
            fixture.transform.parent = FixtureContainer.transform;
            fixture.transform.localPosition = Vector3.zero;
            // The preview is drawn at a quarter of its size on the HUD layer so it renders with
            // the HUD.
            fixture.transform.localScale = new Vector3(.25f, .25f, 1);
            fixture.layer = GameConstants.HUD_LAYER;   
      }
    }
	#endregion

}
