/*
 * Reads a screen name in a development popup and, depending on the mode string given to Setup,
 * queues one of three admin transactions: assume an identity, save the current state as a plain or
 * PVP blob, or find an opponent. Setup must run first, because it resets the label, disables
 * confirm and reports the popup ready. Opening swaps the label for an editable field, and typing
 * enables confirm once the name is long enough. Submitting copies the field back into the label,
 * which OnConfirm reads. Each success callback reports the outcome and then closes the popup,
 * restarts the game, or shows the field again for another try.
 */
using System;

public class FindOpponentPopup : PopupBehavior
{
	/// <summary>
	/// Setup and OnConfirm compare against these mode strings, and any other value,
	/// FIND_OPPONENT_MODE included, falls through to the find-opponent branch.
	/// </summary>
	public static string FIND_OPPONENT_MODE = "FindOpponent";
	public static string ASSUME_IDENTITY_MODE = "AssumeIdentity";
	public static string SAVE_BLOB_MODE = "SaveBlob";
	public static string SAVE_PVP_BLOB_MODE = "SavePVPBlob";
	public const int ACCOUNT_NAME_CHARACTER_MIN = 4;
	
	public UILabel TitleText;
	public UILabel NameText;
	public UILabel ErrorText;
	public UILabel DescriptionText;
	public UIInput NameField;
	public UIButton ConfirmButton;
	
	/// <summary>
	/// OnSubmitName sets this so that the next interceptor click is swallowed once instead of
	/// closing every popup.
	/// </summary>
	bool ignoreClick;
	bool isOpen;
	string mode;
	
	public void Setup(string mode="AssumeIdentity")
	{
		// defaults
		NameText.text = "Screen Name";
		ConfirmButton.isEnabled = false;
		ignoreClick = false;
		isOpen = false;
		
		this.mode = mode;
		if (mode == FindOpponentPopup.ASSUME_IDENTITY_MODE)
		{	
			TitleText.text = "Assume Identity";
			DescriptionText.text = "This development tool allow you to login as the given screen name";
		}
		else if (mode == FindOpponentPopup.SAVE_BLOB_MODE || mode == FindOpponentPopup.SAVE_PVP_BLOB_MODE)
		{
			TitleText.text = "Save Blob";
			if (mode == FindOpponentPopup.SAVE_PVP_BLOB_MODE)
			{
				TitleText.text = "Save PVP Blob";
			}
			DescriptionText.text = "This tool allows you to save this game state as a particular screen name - Any existing blob with the given name will be stomped";
		}
		else
		{
			TitleText.text = "Find Opponent";
			DescriptionText.text = "This development tool will set your next pvp match to the given screen name";
		}
		
		ServiceLocator.UIManager.OnPopupReady(this);
	}
	
	public override void OnOpen()
	{
		base.OnOpen();
		OnNameHeroClick();
		isOpen = true;
	}
		
	public override void OnInterceptorClick()
	{
		// Clicks that arrive before OnOpen has finished are ignored.
		if (!isOpen)
		{
			return;
		}
		
		if(ignoreClick)
		{
			ignoreClick = false;
		}
		else
		{
			ServiceLocator.UIManager.CloseAllPopups();
		}
	}
	
	public void OnNameHeroClick ()
	{
		NameField.value = NameText.text;
		NameField.isSelected = true;
		NameText.gameObject.SetActive(false);
		NameField.gameObject.SetActive(true);
	}
	
	public void OnTyping()
	{
		if(NameField.gameObject.activeSelf)
		{
			NameField.validation = UIInput.Validation.Name;
			// For example, "Abc" (3 characters) keeps confirm disabled and "Abcd" (4) enables it.
			ConfirmButton.isEnabled = NameField.text.Length >= ACCOUNT_NAME_CHARACTER_MIN;
		}
	}
	
	public void OnSubmitName()
	{
		ignoreClick = true;
		NameText.gameObject.SetActive(true);
		NameText.text = NameField.value;
		NameField.gameObject.SetActive(false);
	}
	
	public void OnConfirm ()
	{
		if (!ConfirmButton.isEnabled)
		{
			return;
		}
		
		// After trimming, a name of only spaces becomes empty, so the prompt is shown and no
		// transaction is queued.
		string nameID = NameText.text.Trim();
		if(string.IsNullOrEmpty(nameID))
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("screenname_enter"));
			return;
		}
		
		if (mode == ASSUME_IDENTITY_MODE)
		{
			AdminAssumeIdentityTransaction xact = new AdminAssumeIdentityTransaction(nameID);
			xact.SuccessCallback = OnAssumeIdentityReturned;
			xact.queue();
		}
		else if (mode == SAVE_BLOB_MODE)
		{
			AdminSaveBlobTransaction xact = new AdminSaveBlobTransaction(nameID, false);
			xact.SuccessCallback = OnSaveBlobTransactionReturned;
			xact.queue();
		}
		else if (mode == SAVE_PVP_BLOB_MODE)
		{
			AdminSaveBlobTransaction xact = new AdminSaveBlobTransaction(nameID, true);
			xact.SuccessCallback = OnSaveBlobTransactionReturned;
			xact.queue();
		}
		else
		{
			AdminFindScreenNameTransaction xact = new AdminFindScreenNameTransaction(nameID);
			xact.SuccessCallback = OnXactReturned;
			xact.queue();
		}
	}
		
	public void OnSaveBlobTransactionReturned(BaseTransaction baseXact)
	{
		AdminSaveBlobTransaction xact = baseXact as AdminSaveBlobTransaction;
		if (xact.Successful)
		{
			ServiceLocator.UIManager.ShowFlyupText("Saved blob as " + xact.ScreenName, FlyupTextBehavior.GOLD);
		}
		else
		{	
			ServiceLocator.UIManager.ShowFlyupText("Failed to save blob", FlyupTextBehavior.ERROR);
		}
		
		// The popup closes whether the save succeeded or failed.
		Close();
	}
	
	public void OnAssumeIdentityReturned(BaseTransaction baseXact)
	{
		AdminAssumeIdentityTransaction xact = baseXact as AdminAssumeIdentityTransaction;
		if(xact.Found)
		{
			// The credentials are recorded before Restart, so they are already stored when the
			// game starts again.
			ServiceLocator.userIdManager.recordAccountCredentials(xact.UserId, xact.AuthHash);
			ServiceLocator.MainGame.Restart();
		}
		else
		{	
			ServiceLocator.UIManager.ShowFlyupText("Couldn't find a user with screen name " + xact.ScreenName, FlyupTextBehavior.ERROR);
			// When no user is found, the field is shown again so another name can be typed, and
			// the popup stays open.
			NameText.gameObject.SetActive(false);
			NameField.gameObject.SetActive(true);
		}
	}
	
	public void OnXactReturned(BaseTransaction baseXact)
	{
		AdminFindScreenNameTransaction xact = baseXact as AdminFindScreenNameTransaction;
		if(xact.Found)
		{
			ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");
			
			// Only the attacker id is filled in, and that model sets up the army-selection popup
			// that follows.
			PvpBattleResult model = new PvpBattleResult();
			model.AttackerId = xact.UserId;
			AttackPopup popup = ServiceLocator.UIManager.QueuePopup<AttackPopup>("PVPChooseArmyPopupNew");
			popup.Setup(model);	
			Close();
		}
		else
		{	
			ServiceLocator.UIManager.ShowFlyupText("Couldn't find a user with screen name " + xact.ScreenName, FlyupTextBehavior.ERROR);
			NameText.gameObject.SetActive(false);
			NameField.gameObject.SetActive(true);
		}
	}
}
