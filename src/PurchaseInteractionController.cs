/*
 * Controls a building that is being bought and placed. It turns this object into a tk2d button and
 * floats a confirm/cancel menu below it in the gameboard UI. Update keeps the menu under the
 * sprite and enables confirm only while the map reports a valid placement. Holding the building
 * switches the map to BuyMovement through InteractiveHeld; the button's click message,
 * CancelMoveInteraction, returns the map to BuyPlacement and re-arms the hold handler. OnPurchase
 * either prompts a rush when all builders are busy or, once placement succeeds, removes the menu
 * and this component.
 */
using UnityEngine;

public class PurchaseInteractionController : MonoBehaviour
{
	public string EntityTemplateId;
	public GameObject Footprint;

	protected GameObject ContextButtonMenu;
	protected GameObject PurchaseButton;

    protected MapScene Map;

	private string currentlyUpgradingEntity;

	public void Init(string entityTemplateId, GameObject footprint)
	{
		EntityTemplateId = entityTemplateId;
		Map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		Footprint = footprint;

		// All three sprite states use the current sprite, and targetScale is 1, so pressing
		// changes neither look nor size.
		tk2dButton myButton = gameObject.AddComponent<tk2dButton>();
		gameObject.GetComponent<tk2dButton>().targetScale = 1;
		myButton.targetObject = gameObject;
		myButton.buttonUpSprite = gameObject.GetComponent<tk2dSprite>().CurrentSprite.name;
		myButton.buttonDownSprite = gameObject.GetComponent<tk2dSprite>().CurrentSprite.name;
		myButton.buttonPressedSprite = gameObject.GetComponent<tk2dSprite>().CurrentSprite.name;
		myButton.viewCamera = ServiceLocator.GameboardCamera.GetComponent<Camera>();

		// The menu exists from Init onward, so Update positions it from the next frame.
		ShowContextMenu();
	}

	void Update()
	{
		if (ContextButtonMenu != null)
		{
			// The confirm button is re-enabled or disabled every frame to match Map.CanPlace.
			SetPurchaseEnabled(Map.CanPlace);
			// Sits 30 units below the sprite's bottom edge, at z -10. Example: a renderer 200 tall
			// gives a y offset of -100 - 30 = -130.
			ContextButtonMenu.transform.position = transform.position + new Vector3(0, -gameObject.GetComponent<Renderer>().bounds.size.y / 2 - 30, -10);
            TimeShim.CatchUp();
		}
	}

	public void AddGameboardUI(GameObject go)
	{
        ServiceLocator.GameboardUIRoot.AddChild(go);

		UIWidget[] gamebaordWidgets = go.GetComponents<UIWidget>();

		foreach(UIWidget widget in gamebaordWidgets)
		{
			// Each widget's depth is raised by the object's z, truncated to int. Example: depth 1
			// at z 12.7 becomes 13. Only widgets on go itself are adjusted, not its children.
			widget.depth = widget.depth + (int)transform.position.z;
		}
	}

    public void ShowContextMenu()
    {
		GameObject building = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId);

		ContextButtonMenu = ServiceLocator.ResourceCache.FetchPrefabFromDisk("PurchaseMenuRoot") as GameObject;
		AddGameboardUI(ContextButtonMenu);
		ContextButtonMenu.transform.position = transform.position + new Vector3(0, -gameObject.GetComponent<Renderer>().bounds.size.y / 2 - 30, -10);
		
		PurchaseButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextCheckButton") as GameObject;
		// While a UI hook is running the cancel button is left out, so only confirm remains.
		if(!ServiceLocator.UIHookManager.IsRunningHook())
        {
    		GameObject cancelButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextCancelButton") as GameObject;
    		ContextButtonMenu.AddChild(cancelButton);
    		cancelButton.GetComponent<ContextMenuButton>().Init(this, "OnCancel", string.Empty);
    		cancelButton.GetComponent<UIWidget>().depth = 1;
    		cancelButton.transform.localPosition = Vector3.zero;
        }

		ContextButtonMenu.AddChild(PurchaseButton);
		PurchaseButton.transform.localPosition = Vector3.zero;
		
		// Create events
		PurchaseButton.GetComponent<ContextMenuButton>().Init(this, "OnPurchase", string.Empty);
		PurchaseButton.GetComponent<UIWidget>().depth = 1;
		// The grid is laid out only after both buttons are children.
		ContextButtonMenu.GetComponent<UIGrid>().Reposition();

        // Holding the sprite fires InteractiveHeld, and a click sends CancelMoveInteraction to the
        // target object.
        gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent += InteractiveHeld;
		gameObject.GetComponent<tk2dButton>().messageName = "CancelMoveInteraction";
    }

	public void SetPurchaseEnabled(bool enabled)
	{
		PurchaseButton.GetComponent<UIButton>().isEnabled = enabled;
	}

    public void InteractiveHeld(tk2dButton source)
    {
		MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		map.State = MapScene.MapState.BuyMovement;
		// Unsubscribing makes the hold switch fire once until CancelMoveInteraction subscribes it
		// again.
		gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent -= InteractiveHeld;
    }

	public void OnPurchase()
	{
		if(PurchaseButton.GetComponent<UIButton>().isEnabled)
		{
			var currentlyUpgradingIds = GameState.Map.CurrentlyUpgradingIds;
		    var map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		    // The map's next click is ignored whichever branch runs.
		    map.IgnoreNextClick = true;

		    // Builders are all busy when the number of upgrading ids reaches the builder resource,
		    // for example 2 upgrades with 2 builders. The rush prompt gets OnPurchase as its
		    // callback so that it can retry.
		    if (currentlyUpgradingIds.Count >= GameState.Player.GetResourceValue("e_resource_builders")) {
                map.PromptRush(this, "OnPurchase");
		    } else if (map.TryBuyPlacement()) {
				ContextButtonMenu.DestroyAllChildren();
				gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent -= InteractiveHeld;
				Destroy(ContextButtonMenu);
				// Only this component is destroyed; the building object itself stays.
				Destroy(this);
			}
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("cannot_place_building"), FlyupTextBehavior.ERROR);
		}
	}

	public void OnCancel()
	{
		MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		ContextButtonMenu.DestroyAllChildren();
		Destroy(ContextButtonMenu);
		// The menu is removed here, and the map handles cancelling the placement.
		map.CancelBuyPlacement();
	}

	public void CloseContextMenu()
	{
		// Restores OnClick as the click message, so taps no longer reach CancelMoveInteraction.
		gameObject.GetComponent<tk2dButton>().messageName = "OnClick";
		gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent -= InteractiveHeld;

		Destroy(ContextButtonMenu);
		ContextButtonMenu = null;
	}

	public void CancelMoveInteraction()
	{
		MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		map.State = MapScene.MapState.BuyPlacement;
		gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent -= InteractiveHeld;
		// Removing before adding keeps exactly one subscription, even if the handler was still
		// attached.
		gameObject.GetComponent<tk2dButton>().ButtonAutoFireEvent += InteractiveHeld;
	}
	
	void OnDestroy()
	{
		// CloseContextMenu sets the field to null, so this cleanup runs only for a menu that is
		// still alive.
		if (ContextButtonMenu != null)
		{
			ContextButtonMenu.DestroyAllChildren();
			Destroy(ContextButtonMenu);
		}
	}
}
