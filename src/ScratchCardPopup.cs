/*
 * Shows the player's scratch card: a grid of ScratchEntry tiles, a key count, tries left and
 * countdowns. Init reads the card template and fills the text, OnOpen shows the info popup and
 * builds the grid, and FixedUpdate refreshes the timers. All state comes from
 * GameState.Player.ScratchCard. A card counts as finished when Scratches reaches BaseScratches or
 * 86400 seconds (24 hours) pass after StartTime. Only then does TryRerollScratchCard reset it and
 * ReInit rebuild the popup.
 */
using System;
using System.Linq;
using UnityEngine;

/**
 * This is a general scratch popup, used when you want to provide your users with a slot card
 * - Any popup should have an init method for passing in a entityTemplateId
 */
public class ScratchCardPopup : PopupBehavior {
	public UILabel HeaderLabel;
	public UILabel TriesLabel;
	public UILabel TimeLabel;
	public UILabel KeysLabel;
	public UIButton CloseButton;
	public UIGrid PrizesGrid;
	public GameObject BasicKeyIcon;
	public GameObject PremiumKeyIcon;
	public GameObject AnimSequenceContainer;
	public GameObject RefreshButton;

	protected string ScratchCardETID;
	protected string HeaderBase;
	/// <summary>
	/// End of the timed content in seconds, compared against server time divided by 1000. It stays
	/// 0 when the template has no TimedContentComponent, which turns off the header countdown in
	/// FixedUpdate.
	/// </summary>
	protected int EndTime;
	/// <summary>
	/// Static, so every instance shares it. Once any popup sets it, the info popup is not opened
	/// automatically again, and nothing here resets it.
	/// </summary>
	private static bool ShowedInfoPopup = false;

	/**
	 * Passing in the entity_id that the purchase popup was called with
	 */
	public void Init(string entityTemplateId) {		
		ScratchCardETID = entityTemplateId;
		
		GameObject scratchCard = ServiceLocator.EntityTemplates.getEntityTemplateByName(ScratchCardETID, false);
		TimedContentComponent tcc = scratchCard.GetComponent<TimedContentComponent>();
		if (tcc != null) {
			EndTime = (int)tcc.EndTime;
		}
		
		InitText();

		// tell the UI manager we have been loaded. We don't actually open the screen whilst it's loading.
		ServiceLocator.UIManager.OnPopupReady(this);
	}
	
	public void FixedUpdate() {
		// Seconds left in the card's window. For example, StartTime 1000 and a server time of
		// 50,000,000 ms give 1000 + 86400 - 50000 = 37400.
		double timeLeft = GameState.Player.ScratchCard.StartTime + 86400 - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
		if (GameState.Player.ScratchCard.Scratches >= MasterTuningComponent.Instance.BaseScratches || timeLeft <= 0) {
			TimeLabel.text = string.Empty;
			TriesLabel.text = string.Empty;					
		} else {
			TimeLabel.text = Util.FormatTime(timeLeft, true, false);
		}
		
		// Only premium cards run the header countdown, because InitText activates PremiumKeyIcon
		// only when the cost includes the premium key. When time runs out, the header falls back
		// to the plain title.
		if (PremiumKeyIcon.activeSelf && EndTime > 0) {
			timeLeft = EndTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
			if (timeLeft > 0) {
				HeaderLabel.text = HeaderBase + " - " + Util.FormatTime(timeLeft, true, false);
			} else {
				HeaderLabel.text = HeaderBase;
			}
		}
	}
	
	/// <summary>
	/// Unlike Init, this keeps the EndTime read earlier and does not call OnPopupReady. It reruns
	/// the info-popup check and rebuilds the grid.
	/// </summary>
	protected void ReInit(string entityTemplateId) {
		ScratchCardETID = entityTemplateId;
		
		InitText();
		ShowInfoPopup();
		InitPanel();		
	}

	public override void OnOpen() {
		base.OnOpen();
		ShowInfoPopup();
		InitPanel();
	}


	protected void ShowInfoPopup() {		
		// Opens the info popup only if it has not been shown yet and the card window is still
		// open.
		if (!ShowedInfoPopup && (GameState.Player.ScratchCard.StartTime + 86400 - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d > 0)) {
			OnOpenInfoPopup();
		}
	}
	
	public void OnOpenInfoPopup() {
		ShowedInfoPopup = true;
		ScratchCardInfoPopup scratchInfoPopup = ServiceLocator.UIManager.OpenPopupImmediate<ScratchCardInfoPopup>("ScratchInfoPopup", false, true);
		scratchInfoPopup.Init(ScratchCardETID);
	}
	
	/// <summary>
	/// Picks the key resource from the Purchase cost. It is basic by default and premium when that
	/// key appears in the cost, and the two icons are switched to match.
	/// </summary>
	public void InitText() {
		BasicKeyIcon.SetActive(true);
		PremiumKeyIcon.SetActive(false);
		GameObject sc = ServiceLocator.EntityTemplates.getEntityTemplateByName(ScratchCardETID, false);
		ScratchCardComponent scComp = sc.GetComponent<ScratchCardComponent>();
		var costs = scComp.Requirements.GetConsumeAmounts("Purchase", null);
		string resourceCell = "e_resource_scratch_key_basic";
		if (costs.ContainsKey("e_resource_scratch_key_premium")) {
			resourceCell = "e_resource_scratch_key_premium";	
			BasicKeyIcon.SetActive(false);
			PremiumKeyIcon.SetActive(true);
		}
		double keys = GameState.Player.GetResourceValue(resourceCell);
		KeysLabel.text = "x" + keys.ToString("N0");
		if (GameState.Player.ScratchCard.Scratches >= MasterTuningComponent.Instance.BaseScratches || (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= GameState.Player.ScratchCard.StartTime + 86400)) {
			TriesLabel.text = string.Empty;
		} else {
			// For example, BaseScratches 3 with 1 scratch done gives 2; zero or less leaves the
			// label empty.
			int num = MasterTuningComponent.Instance.BaseScratches - GameState.Player.ScratchCard.Scratches;
			TriesLabel.text = num > 0 ? JB.LocWithParams("scratch_tries_left", Hash.Create(new object[]{"num", num.ToString("N0")})) : string.Empty;
		}
		
		if (sc.HasComponent<ShopItemConfigurationComponent>()) {
			HeaderBase = sc.GetComponent<ShopItemConfigurationComponent>().Title;
		} else {
			HeaderBase = JB.Loc(ScratchCardETID, "Resources");
		}
		// FixedUpdate appends the countdown to HeaderBase.
		HeaderLabel.text = HeaderBase;
	}

	public void InitPanel()
	{		
		// Clears old tiles so a rebuild after a scratch or reset does not stack entries.
		PrizesGrid.gameObject.DestroyAllChildrenRIGHTNOW();
		PrizesGrid.cellHeight = 190f;
		PrizesGrid.cellWidth = Math.Max(180, 236);
		GameObject sc = ServiceLocator.EntityTemplates.getEntityTemplateByName(ScratchCardETID, false);
		AssetComponent ac = sc.GetComponent<AssetComponent>();
		
		for(int i = 0; i < GameState.Player.ScratchCard.RolledRewards.Length; i++) {
			GameObject scratchEntryPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ScratchEntry");
			
			ScratchEntry se = scratchEntryPrefab.GetComponent<ScratchEntry>();
			// A null rolled reward marks an unrevealed slot, shown as a chest with the card's
			// icon. Otherwise the reward is shown as owned only if its index is in
			// ScratchedIndices.
			if (GameState.Player.ScratchCard.RolledRewards[i] == null) {
				se.InitAsChest(this, ScratchCardETID, i, ac.Icon);
			} else {
				se.InitAsInboxItem(this, ScratchCardETID, i, GameState.Player.ScratchCard.ScratchedIndices.Contains(i), GameState.Player.ScratchCard.RolledRewards[i]);
			}
			
			PrizesGrid.AddChild(scratchEntryPrefab.transform);
			scratchEntryPrefab.transform.localScale = Vector3.one;
		}
		PrizesGrid.Reposition();
		
		// Uses the same finished-or-expired condition as TryRerollScratchCard, so the refresh
		// button appears exactly when a reset is allowed.
		if (GameState.Player.ScratchCard.Scratches >= MasterTuningComponent.Instance.BaseScratches || (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= GameState.Player.ScratchCard.StartTime + 86400)) {
			RefreshButton.SetActive(true);
			TriesLabel.text = string.Empty;
		} else {
			RefreshButton.SetActive(false);
		}
	}
	
	public void TryRerollScratchCard() {
		if (GameState.Player.ScratchCard.Scratches >= MasterTuningComponent.Instance.BaseScratches || (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= GameState.Player.ScratchCard.StartTime + 86400)) {
			WaitingScreen.OpenScreen(JB.Loc("scratch_loading_treasure"));
			var srt = new ScratchCardResetTransaction();
			srt.SuccessCallback += (xact) => {
				WaitingScreen.CloseScreen(()=>{
					// Rebuilds from the ETID in player data after the reset, which can differ from
					// the card shown before.
					ReInit(GameState.Player.ScratchCard.ScratchCardETID);
				});
			};
			srt.queue();
		}		
	}
}
