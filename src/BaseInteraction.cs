/*
 * Drives the floating UI above one map fixture: a context-menu root holding a guitar pick, a
 * separate harvest pick, and a ready effect. Subclasses override UpdateInteraction to choose a
 * visual-state string. SetVisualState then either fades the menu out, or builds it and passes the
 * state to the HandleVisualState hook. Removal takes two steps: a 0.25 s fade, then destruction
 * followed by RefreshInteraction, which re-runs UpdateInteraction and may rebuild the menu. The
 * flags IsClearing, IsAppearing and IsHarvestPickClearing stop fades from overlapping, and Init
 * must run before any other call because nearly every method uses Controller and Map.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseInteraction : MonoBehaviour
{
	public InteractionController Controller;
	public GameObject HarvestPick;
	public GameObject ContextMenuRoot;
	public GameObject ChicGuitarPick;
	public GameObject ReadyEffect;

	/// <summary>
	/// Taken from the active scene by Init; the methods that consult Map expect that scene to be a
	/// MapScene.
	/// </summary>
	protected MapScene Map;
	/// <summary>
	/// True while the context menu is fading out; it blocks a second ClearGuitarPick and makes
	/// GetDescriptionPosition use the fixture-based position. ShowContextMenu resets it.
	/// </summary>
	protected bool IsClearing;
	/// <summary>
	/// True during the 0.25 s fade-in; a clear requested in that window destroys the menu at once
	/// instead of starting a fade-out.
	/// </summary>
	protected bool IsAppearing;
	protected bool IsHarvestPickClearing;
	/// <summary>
	/// After OnGuitarPickClick forwards a click, the next call is dropped and clears the flag, so
	/// forwarded and dropped calls alternate.
	/// </summary>
	protected bool IgnoreNextClick;

	public virtual void Init(InteractionController controller)
	{
		Controller = controller;
		Map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		IsClearing = false;
		IsAppearing = false;
		IsHarvestPickClearing = false;
		IgnoreNextClick = false;
	}

	public virtual List<ContextMenuButton> GetContextMenuButtons() { return null; }

	public virtual void UpdateInteraction() { return; }

	/// <summary>
	/// Called again after every fade-out completes, so the state is re-evaluated and the menu can
	/// be rebuilt; does nothing while the game is restarting.
	/// </summary>
	public virtual void RefreshInteraction()
	{
		if (GameState.IsRestarting)
			return;
		UpdateInteraction();
		UpdatePosition();

		Controller.UpdateGameboardBuildingDescription();
	}

	public virtual void UpdateMoveState() { UpdatePosition(); }

	public virtual void SetInteractionVisible(bool visible)
	{
		if (!visible)
		{
			if (ContextMenuRoot != null)
				ClearGuitarPick();
			if (HarvestPick != null)
				ClearHarvestPick();
		}
		else
			RefreshInteraction();
	}

	/// <summary>
	/// Example with a renderer 200 units tall: a defense fixture lifts the menu by 50, any other
	/// fixture by 160. The template's GuitarPickX/Y offsets are added after that, and z is reduced
	/// by 10.
	/// </summary>
	public virtual void UpdatePosition()
	{
		if (ContextMenuRoot != null)
		{
			Vector3 pos = this.transform.position;
			if (Controller.isDefense)
				pos.y += gameObject.GetComponent<Renderer>().bounds.size.y / 4f;
			else
				pos.y += gameObject.GetComponent<Renderer>().bounds.size.y / 2f + 60f;

			GameObject effectRow = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
			if (effectRow.HasComponent<AssetComponent>())
			{
				pos.x += effectRow.GetComponent<AssetComponent>().GuitarPickX;
				pos.y += effectRow.GetComponent<AssetComponent>().GuitarPickY;
			}

			pos.z -= 10.0f;
			ContextMenuRoot.transform.position = pos;
		}
	}

	/// <summary>
	/// Only a changed state (see IsDirty) does anything. An empty state fades the menu out.
	/// Otherwise the menu is created if needed, and the subclass hook runs only if the menu now
	/// exists, because ShowContextMenu returns without building one while the map is in movement
	/// state.
	/// </summary>
	public void SetVisualState(string newState)
	{
		if (IsDirty(newState))
		{
			Controller.SetVisualState(newState);
			ClearReadyEffect();
			if (IsEmptyState(newState))
				ClearGuitarPick();
			else
			{
				ShowContextMenu();

				if (ContextMenuRoot != null)
				{
					HandleVisualState(newState);
					UpdatePosition();

					Controller.UpdateGameboardBuildingDescription();
				}
			}
		}
	}

	/// <summary>
	/// True when there is no menu, when the state counts as empty, or when the state differs from
	/// the controller's. Repeating the same non-empty state while a menu exists is therefore a
	/// no-op.
	/// </summary>
	public virtual bool IsDirty(string newState)
	{
		return (ContextMenuRoot == null || IsEmptyState(newState) || newState != Controller.VisualState);
	}

	protected virtual void HandleVisualState(string newState) { return; }

	/// <summary>
	/// The menu root and harvest pick are separate objects handed to Controller.AddGameboardUI, so
	/// they are destroyed explicitly together with this component.
	/// </summary>
	private void OnDestroy()
	{
		if (ContextMenuRoot != null)
			Destroy(ContextMenuRoot);

		if (HarvestPick != null)
			Destroy(HarvestPick);
	}

	public void SetInteractive(bool enabled)
    {
		if (ChicGuitarPick != null)
		{
			ChicGuitarPick.GetComponent<ChicletGuitarPick>().ActionTextPick.GetComponent<BoxCollider>().enabled = enabled;
			ChicGuitarPick.GetComponent<ChicletGuitarPick>().HeroChiclet.GetComponent<BoxCollider>().enabled = enabled;
		}

		if (HarvestPick != null)
			HarvestPick.GetComponent<BoxCollider>().enabled = enabled;
	}

	public virtual void ClearGuitarPick()
	{
		if (ContextMenuRoot != null && !IsClearing)
		{
			ClearReadyEffect();
			if (IsAppearing)
				OnClearContextMenuRoot();
			else
			{
				// Each child fades over 0.25 s, and the timeout of the same length then destroys
				// the root and refreshes.
				IsClearing = true;
				foreach (Transform gpComponent in ContextMenuRoot.transform)
					TweenUtil.FadeOut(gpComponent.gameObject, 0.25f, 0f);
				this.SetTimeout(0.25f, OnClearContextMenuRoot);
			}
		}  
	}

	protected void OnClearContextMenuRoot()
	{
        DestroyContextMenuRoot();
        RefreshInteraction();
	}

	public virtual void PulseUIElementsOnTap() { return; }

	/// <summary>
	/// Does nothing if a menu already exists or the map is in movement state. The order matters:
	/// subclass content is added before positioning and before the UIGrid lays out its children.
	/// </summary>
	public virtual void ShowContextMenu(bool fadeIn = true)
	{
		if (ContextMenuRoot != null || Map.IsMovementState())
			return;

		IsClearing = false;

		ContextMenuRoot = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuRoot");
		Controller.AddGameboardUI(ContextMenuRoot);
		SetupContextMenu();
		UpdatePosition();
		ContextMenuRoot.GetComponent<UIGrid>().Reposition();
		if (fadeIn)
		{
			IsAppearing = true;
			TweenUtil.FadeIn(ContextMenuRoot, 0.25f, 0f);
			// Started by name so that DestroyContextMenuRoot can stop it by the same name.
			StartCoroutine("OnFinishShowContextMenu");
		}
	}

	protected IEnumerator OnFinishShowContextMenu()
	{
		yield return new WaitForSeconds(0.25f);
		IsAppearing = false;
	}

	protected virtual void SetupContextMenu()
	{
		ChicGuitarPick = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ChicGuitarPick");
		ContextMenuRoot.AddChild(ChicGuitarPick);
		ChicGuitarPick.transform.localPosition = Vector3.zero;
		ChicGuitarPick.transform.localScale = Vector3.one;
		// The pick's colliders start enabled or disabled to match the fixture's own tk2dButton.
		SetInteractive(gameObject.GetComponent<tk2dButton>().enabled);
	}

	/// <summary>
	/// Clears every reference to the menu and stops a pending fade-in coroutine, so a later
	/// ShowContextMenu starts from a clean state.
	/// </summary>
	public void DestroyContextMenuRoot()
	{
		if (ContextMenuRoot != null)
			ContextMenuRoot.DestroyAllChildren();

        Destroy(ContextMenuRoot);
        ContextMenuRoot = null;
        ChicGuitarPick = null;
        IsAppearing = false;
        StopCoroutine("OnFinishShowContextMenu");
	}

	public void ShowHarvestPick(string harvestResource, string icon)
	{
		// Skipped if a harvest pick already exists, the map is in movement state, the fixture is
		// selected, or the player cannot see guitar picks. Showing a harvest pick removes the
		// context menu immediately, without a fade.
		if (HarvestPick != null || Map.IsMovementState() || Controller.IsFixtureSelected() || !GameState.Player.CanSeeGuitarPicks)
			return;

		DestroyContextMenuRoot();
		IsHarvestPickClearing = false;
		HarvestPick = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuitarPick");
		Controller.AddGameboardUI(HarvestPick);

		// Routes a click on the pick to Controller.OnClick.
		EventDelegate hpClick = new EventDelegate();
		hpClick.target = Controller;
		hpClick.methodName = "OnClick";
		HarvestPick.GetComponent<UIButton>().onClick.Add(hpClick);

		HarvestPick.GetComponent<BoxCollider>().enabled = Controller.IsEnabled();

		// The icon loads through a callback. It is drawn one depth above the pick, scaled 1.5 for
		// "e_resource_coin" and 1.3 otherwise, and the fade-in runs only once the icon is
		// attached.
		ServiceLocator.ResourceCache.Create(icon, HarvestPick, go =>
		{
			HarvestPick.AddChild(go);
			go.GetComponent<UIWidget>().depth = HarvestPick.GetComponent<UIWidget>().depth + 1;
			Vector3 icon_scale = harvestResource == "e_resource_coin" ? new Vector3(1.5f, 1.5f, 1.0f) : new Vector3(1.3f, 1.3f, 1.0f);
			go.transform.localPosition = new Vector3(0f, 5f, 0f);
			go.transform.localScale = icon_scale;
			TweenUtil.FadeIn(HarvestPick, 0, 0);
		});

		Vector3 toolTipPos = this.transform.position;
		// Example with a renderer 200 units tall: the pick sits 150 above the fixture before
		// template offsets, and its z is reduced by 100 rather than the menu's 10.
		toolTipPos.y += gameObject.GetComponent<Renderer>().bounds.size.y / 2f + 50f;
		GameObject effectRow = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
		if (effectRow.HasComponent<AssetComponent>())
		{
			toolTipPos.x += effectRow.GetComponent<AssetComponent>().GuitarPickX;
			toolTipPos.y += effectRow.GetComponent<AssetComponent>().GuitarPickY;
		}

		toolTipPos.z -= 100f;
		HarvestPick.transform.position = toolTipPos;
	}

	public void ClearHarvestPick()
	{
		// The flag blocks a second fade while one is running; only ShowHarvestPick resets it.
		if (HarvestPick != null && !IsHarvestPickClearing)
		{
			IsHarvestPickClearing = true;
			foreach (Transform child in HarvestPick.transform)
				TweenUtil.FadeOut(child.gameObject, 0.25f, 0f);
			TweenUtil.FadeOut(HarvestPick.gameObject, 0.25f, 0f);

			this.SetTimeout(0.25f, OnClearHarvestPick);
		}
	}

	protected void OnClearHarvestPick()
	{
		DestroyHarvestPick();
		RefreshInteraction();
	}

	public void DestroyHarvestPick()
	{
		Destroy(HarvestPick);
		HarvestPick = null;
	}

	/// <summary>
	/// Does nothing while the fixture is upgrading. Any state other than the three listed leaves
	/// the pick's mode unchanged but still sets the icon and the click callback. ChicGuitarPick
	/// must already exist.
	/// </summary>
	public void SetActionText(string icon, string state)
	{
		if (!Controller.IsUpgrading())
		{
			var chiGuitarPick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
			if (state == "Default")
				chiGuitarPick.SetCallToActionState();
			else if (state == "Collect")
				chiGuitarPick.SetCollectState();
			else if (state == "Full")
				chiGuitarPick.SetFullState();

			chiGuitarPick.SetIcon(icon);
			chiGuitarPick.SetButtonCallback(this, "OnGuitarPickClick");
		}
	}

	protected void OnGuitarPickClick()
	{
		if (IgnoreNextClick)
			IgnoreNextClick = false;
		else
		{
			IgnoreNextClick = true;
			// Also sets the map's own IgnoreNextClick flag before the controller handles the
			// click.
			Map.IgnoreNextClick = true;
			Controller.OnClick();
		}
	}

	/// <summary>
	/// Requires ChicGuitarPick to exist. When the timer finishes, OnProgressBarComplete refreshes
	/// the interaction and the HUD.
	/// </summary>
	public void SetProgressBar(double startTime, double duration, bool redProgress = false)
	{
		var chiGuitarPick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		chiGuitarPick.OnCompleteCallback = OnProgressBarComplete;
		chiGuitarPick.SetTime(startTime, duration, redProgress);
		chiGuitarPick.SetProgressBarOnly(false);
		chiGuitarPick.SetButtonCallback(this, "OnGuitarPickClick");
		Controller.UpdateGameboardBuildingDescription();
	}

	public void ShowReadyEffect(GameObject parent, Vector3 pos)
	{
		ClearReadyEffect();
		ReadyEffect = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/GuitarPickReady");
		parent.AddChild(ReadyEffect);
		ReadyEffect.transform.localPosition = pos;
		ReadyEffect.transform.localScale = Vector3.one;
	}

	public void ClearReadyEffect()
	{
		if (ReadyEffect != null)
			Destroy(ReadyEffect);
	}

	public virtual void DoRealtimeUpdate()
	{
		return;
	}

	protected virtual void OnProgressBarComplete()
	{
		// A destroyed component compares equal to null, so a callback arriving after destruction
		// returns here.
		if (this == null) return;

		RefreshInteraction();
		Controller.UpdateGameboardBuildingDescription();
		ServiceLocator.UIManager.TownHUD.SyncHUD(false);
		ServiceLocator.UIManager.SyncPopup();
		ServiceLocator.UIHookManager.TryTimerCompleteSkip(Controller.EntityTemplateId);
	}

	protected void SelectFixture(bool showContextMenu=false)
	{
		if (!Controller.IsFixtureSelected())
		{
			Map.DeselectActiveFixture();

			if (showContextMenu)
				Controller.ShowContextMenu();
			else
				Controller.SetSelected();
		}
	}

	public virtual bool IsProgressBarActive()
	{
		return (ChicGuitarPick != null && ChicGuitarPick.GetComponent<ChicletGuitarPick>().IsTimerRunning());
	}

	public virtual bool IsEmptyState(string state) { return false; }

	public virtual bool IsLimboState() { return false; }

	/// <summary>
	/// Example with a renderer height of 100: when there is no pick or it is clearing, rig and
	/// ordinary fixtures rise 87.5 and defense fixtures 25, before template offsets. A pick whose
	/// timer is running, or whose border or background is visible, places the description 63 above
	/// that element. A pick showing neither falls through to the bare fixture position.
	/// </summary>
	public virtual Vector3 GetDescriptionPosition()
	{
		if (ChicGuitarPick != null && !IsClearing)
		{
			var chiGuitarPick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
			if (chiGuitarPick.IsTimerRunning())
			{
				Vector3 progPos = chiGuitarPick.ProgressBar.gameObject.transform.position;
				progPos.y += 63f;
				return progPos;
			}
			else if (chiGuitarPick.Border.activeSelf || chiGuitarPick.Background.activeSelf)
			{
				Vector3 pickPos = chiGuitarPick.Border.transform.position;
				pickPos.y += 63f;
				return pickPos;
			}
		}
		else
		{
			Vector3 pos = this.transform.position;
			if (Controller.isRig)
				pos.y += gameObject.GetComponent<JuiceboxCharacterController>().bounds.size.y / 2f + 37.5f;
			else if (Controller.isDefense)
				pos.y += gameObject.GetComponent<Renderer>().bounds.size.y / 4f;
			else
				pos.y += gameObject.GetComponent<Renderer>().bounds.size.y / 2f + 37.5f;

			GameObject effectRow = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
			if (effectRow.HasComponent<AssetComponent>())
			{
				pos.x += effectRow.GetComponent<AssetComponent>().GuitarPickX;
				pos.y += effectRow.GetComponent<AssetComponent>().GuitarPickY;
			}

			return pos;
		}

		return gameObject.transform.position;
	}
}
