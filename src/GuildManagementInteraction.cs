/*
 * Handles the guild building: its context menu, a warning marker and the guild sigil drawn on the
 * fixture. The menu has a management button and, for guild members, a hero-rental button whose
 * icon changes when a rented guild hero's window is still open. UpdateInteraction shows the
 * warning "Active" marker when hasGuildHero is false, that is, for a guild member with no open
 * rental window. setActiveState and Update both replace the Sigil field's object before rendering
 * again, so one sigil stays on the fixture. Update re-renders when the guild service flags the
 * sigil dirty, unless another player's town is being viewed.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildManagementInteraction : BaseInteraction
{
	public GameObject IconContainer;
	public GameObject GuildBannerRootContainer;
	public TK2DGuildSigil Sigil;

	protected bool RenderingViewPlayer;

	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		if (Controller.isReadOnly) {
			// Unlike the other interactions, read-only returns null rather than an empty list.
			return null;
		}

		List<ContextMenuButton> cmbuttons = new List<ContextMenuButton>();

		GameObject col = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
		
		col.GetComponent<ContextMenuButton>().Init(this, "OnGuildManagementClicked","Cauldron", true);

		if (GameState.Player.Guild == null) {
			GameObject colIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconAlliance");
			col.AddChild(colIcon);
			colIcon.transform.localPosition = new Vector3(0, 0, 0);
			colIcon.transform.localScale = Vector3.one;
			colIcon.GetComponent<UIWidget>().depth = 2;
		} else {

			GameObject bannerConsContainer = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconAllianceBannerHolder");
			col.AddChild(bannerConsContainer);
			// Raises the banner holder 16 units in the button before the guild sigil is drawn into
			// it at depth 2.
			bannerConsContainer.transform.localPosition = new Vector3(0, 16, 0);
			GuildSigil.Render(bannerConsContainer, GameState.Player.Guild, 2);
		}
		cmbuttons.Add(col.GetComponent<ContextMenuButton>());

		if (GameState.Player.Guild != null) {
			GameObject colIcon2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
			
			colIcon2.GetComponent<ContextMenuButton>().Init(this, "OnGuildRentClicked","Cauldron", true);
			// The notification icon is the default; it is replaced when any hero is still within
			// its rental window.
			string iconName = "ContextMenuIconRentHeroNotif";
			if (GameState.Player.GuildMembership != null && GameState.Player.GuildMembership.GuildHeroes != null) {
				foreach (KeyValuePair <string, GuildHeroDigest> kvp in GameState.Player.GuildMembership.GuildHeroes) {
					// Converts server time to seconds before comparing. At 10,000,000 ms (10,000
					// s), a hero with StorageTime 9,000 and MaxRentalTime 2,000 is still active
					// until 11,000 s.
					if (ServiceLocator.time.projectedServerTimeInMilliseconds/1000.0 < kvp.Value.StorageTime + MasterTuningComponent.Instance.MaxRentalTime) {
						iconName = "ContextMenuIconRentHero";
					}
				}
			}
			GameObject statueIcon2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk(iconName);
			colIcon2.AddChild(statueIcon2);
			statueIcon2.transform.localPosition = new Vector3(0, 0, 0);
			statueIcon2.GetComponent<UIWidget>().depth = 3;
			cmbuttons.Add(colIcon2.GetComponent<ContextMenuButton>());
		}
		return cmbuttons;
	}

	public override void UpdateInteraction ()
	{
		// Warning shows only for an editable view where hasGuildHero is false.
		if (!hasGuildHero() && !Controller.isReadOnly) {
			SetVisualState("Active");
		} else {
			SetVisualState("Default");
		}
	}

	protected override void HandleVisualState (string newState)
	{
		switch (newState) 
		{
		case "Active":
			setActiveState ();
			break;
		case "Default":
			setDefaultState ();
			break;
		}
	}

	protected void setDefaultState ()
	{
		if (ChicGuitarPick != null) {
			ChicGuitarPick.DestroyAllChildren ();
			GameObject.Destroy (ChicGuitarPick);
		}
	}

	protected void setActiveState ()
	{
		SetActionText ("ContextMenuIconDefend", "Default");
		ChicletGuitarPick pick = ChicGuitarPick.GetComponent<ChicletGuitarPick> ();
		pick.SetAsSmallPick(pick.WarningBackgroundColor);
		pick.EnableIcon (false);
		pick.OverridePlusIcon ("IconExclaim100@sprite");
		if (Sigil != null) {
			// Removes the previous sigil first, so re-entering this state does not leave
			// duplicates on the fixture.
			GameObject.Destroy(Sigil.gameObject);
		}

		GuildBannerRootContainer = new GameObject ("EmbassyGuildBannerRoot");
		// The grid is disabled so it does not rearrange the banner root added to the menu root.
		ContextMenuRoot.GetComponent<UIGrid> ().enabled = false;

		GameObjectExtensions.AddChild (ContextMenuRoot, GuildBannerRootContainer);

		SetBannerPosition ();

		// Repeats the positioning on the next frame, after the new object has been through one
		// update.
		JB.OnNextFrame (delegate() {
			SetBannerPosition ();
		});

		GuildBannerRootContainer.transform.localScale = new Vector3 (0.35f, 0.35f, 1f);

		// When viewing another town, that player's membership is rendered and RenderingViewPlayer
		// is set; otherwise the local player's guild is rendered.
		if (GameState.IsViewingAnotherPlayer) {

			if (GameState.ViewPlayer.GuildMembership != null) {
				Sigil = TK2DGuildSigil.Render(Controller.gameObject, GameState.ViewPlayer.GuildMembership, 50);
				RenderingViewPlayer = true;
			}
		} else {
			if (GameState.Player.Guild != null) {
				Sigil = TK2DGuildSigil.Render(Controller.gameObject, GameState.Player.Guild, 50);
			}
		}
	}

	public bool hasGuildHero()
	{
		// With no guild the method returns true, so players outside a guild never see the warning
		// marker.
		bool requirePath = GameState.Player.Guild == null;
		
		if (GameState.Player.Guild != null) {
			if (GameState.Player.GuildMembership != null && GameState.Player.GuildMembership.GuildHeroes != null) {
				foreach (KeyValuePair <string, GuildHeroDigest> kvp in GameState.Player.GuildMembership.GuildHeroes) {
					if (ServiceLocator.time.projectedServerTimeInMilliseconds/1000.0 < kvp.Value.StorageTime + MasterTuningComponent.Instance.MaxRentalTime) {
						return true;
					}
				}
			}
		}
		return requirePath;
	}

	public void SetBannerPosition()
	{
	}

	public void Update ()
	{
        if (GameState.IsViewingAnotherPlayer) {
            return;
        }

		// The dirty flag is cleared before the new sigil is drawn, so each flagged change rebuilds
		// once here.
		if (ServiceLocator.Guilds.GuildSigilDirty) {
			ServiceLocator.Guilds.GuildSigilDirty = false;
			if (Sigil != null) {
				GameObject.Destroy(Sigil.gameObject);
			}
			if (GameState.Player.Guild != null) {
				Sigil = TK2DGuildSigil.Render(Controller.gameObject, GameState.Player.Guild, 50);
			}
		}
	}

	public void OnGuildManagementClicked()
	{
		GuildManagementPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<GuildManagementPopup>("GuildPopup", true, true);
		// An empty section opens the popup at its default view; OnGuildRentClicked passes
		// "GuildRentHeroInterior" instead.
		popup.Setup(string.Empty);
	}

	public void OnGuildRentClicked()
	{
		GuildManagementPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<GuildManagementPopup>("GuildPopup", true, true);
		popup.Setup("GuildRentHeroInterior");
	}

	public override bool IsEmptyState(string state)
	{
		return (Controller.IsFixtureSelected() || state == "Default");
	}
}
