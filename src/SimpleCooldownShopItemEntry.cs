/*
 * A shop entry with a cooldown: by default it locks itself and shows the remaining time, while in
 * the regen state it shows the buy button and effects and unlocks. A purchase checks the Purchase
 * requirements, may ask for confirmation, then opens regen items.
 */
using UnityEngine;

public class SimpleCooldownShopItemEntry : SimpleShopItemEntry {

	protected override void SetDefaultState()
	{
		if(ErrorTimerTxt != null){
			ErrorTimerTxt.gameObject.SetActive(true);
		}
		if(ParticleFx != null){
			ParticleFx.gameObject.SetActive(false);
		}
		// The countdown text is set only while time remains.
		if(timeLeft > 0){
			ErrorTimerTxt.text = JB.LocWithParams("shop_available_item", Hash.Create("time", Util.FormatTime(timeLeft)));
		}
		LockItemsAndChildren (gameObject);
	}

	protected override void SetRegenItemState()
	{
		if(BuyButton != null){
			BuyButton.gameObject.SetActive(true);
		}
		if(ParticleFx != null){
			ParticleFx.gameObject.SetActive(true);
		}
		if(ErrorTimerTxt != null){
			ErrorTimerTxt.gameObject.SetActive(false);
		}		
		UnLockItemsAndChildren (gameObject);
	}

	public override void OnStartPurchase (bool skipConfirm = false)
	{
		result = null;
		RequirementCheckResult check = sc.ShopRequirements.Check ("Purchase");
		if(check.Success){
			// The results popup's open-another passes true here, skipping the confirmation popup.
			if(!skipConfirm && IsConfirmRequired()){
				ShowConfirmPopup();
			} else {
				OnPurchaseConfirmed ();
			}
		} else {
			ShowOutOfResourcePopup();
		}
	}

	public override void OnPurchaseConfirmed ()
	{
		OnOpenRegenItems ();
	}

	public override void PlayOpenAnimation ()
	{
		//Remove Sound Cue; will be played in ShopResultsPopup
	}
}
