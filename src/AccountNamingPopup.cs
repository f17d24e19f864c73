/*
 * Runs a popup where the player types an account screen name and sends it to the server. Tapping
 * the name label replaces it with an input field. Typing turns the confirm button on or off by
 * length and capitalises the first character. Submitting copies the text back to the label.
 * OnConfirm checks the label text and queues a SetScreenNameTransaction, which answers through
 * OnNameTaken or OnValidated. Setup must run before the popup opens, and isOpen and ignoreClick
 * decide whether a click outside the popup closes it.
 */
using UnityEngine;

public class AccountNamingPopup : PopupBehavior {

	/// <summary>
	/// OnTyping checks this length: a 3-character name leaves the confirm button disabled, and 4
	/// characters enable it.
	/// </summary>
	public const int ACCOUNT_NAME_CHARACTER_MIN = 4;

    public UILabel TitleText;
    public UILabel NameText;
    public UILabel ErrorText;
    public UIInput NameField;
    public UIButton ConfirmButton;
    public GameObject HighlightArrow;

    static Callback pa;

    /// <summary>
    /// OnSubmitName sets this so the next interceptor click after submitting is used up once
    /// instead of closing every popup.
    /// </summary>
    private bool ignoreClick;
    /// <summary>
    /// Stays false until OnOpen, so interceptor clicks that arrive before the popup has opened are
    /// ignored.
    /// </summary>
    private bool isOpen;

	public void Setup() {
        NameField.value = string.Empty;
        NameField.defaultText = JB.Loc("naming_popup_tap_to_name");
		NameText.text = JB.Loc("select_name");
        TitleText.text = JB.Loc("account_name_title");

        // Starts disabled; only OnTyping enables it, once the field reaches the minimum length.
        ConfirmButton.isEnabled = false;

        ignoreClick = false;
        isOpen = false;
        if (ServiceLocator.PlatformGamingNetworkManager.IsAuthenticated())
        {
        }

        ServiceLocator.UIManager.OnPopupReady(this);
	}

    public override void OnOpen() {
        base.OnOpen();
        isOpen = true;
    }

    public override void OnInterceptorClick() {
        if (!isOpen) {
            return;
        }

        if (ignoreClick) {
            ignoreClick = false;
        } else {
			ServiceLocator.UIManager.CloseAllPopups();
        }
    }

	public void OnNameHeroClick() {
		// If the label still shows the prompt text, the field starts empty instead of holding the
		// prompt.
		if (NameText.text == JB.Loc("select_name")) {
            NameField.value = string.Empty;
        } else {
            NameField.value = NameText.text;
        }

        HighlightArrow.SetActive(false);

		NameField.isSelected = true;
		NameText.gameObject.SetActive(false);
		NameField.gameObject.SetActive(true);
	}

	public void OnTyping() {
		if (NameField.gameObject.activeSelf) {
			NameField.validation = UIInput.Validation.Name;

			ConfirmButton.isEnabled = NameField.text.Length >= ACCOUNT_NAME_CHARACTER_MIN;

			// Upper-casing happens only at length 1, so only the first typed character is
			// capitalised: "a" becomes "A" and later characters stay as typed.
			if (NameField.value.Length == 1) {
				NameField.value = NameField.value.ToUpper();
			}
		}
	}

	public void OnSubmitName() {
        ignoreClick = true;

		NameText.gameObject.SetActive(true);
		NameText.text = NameField.value;
		NameField.gameObject.SetActive(false);
	}

	public void OnConfirm() {
		if (!ConfirmButton.isEnabled) {
			return;
		}

		// Confirmation reads the label, not the input field, so OnSubmitName must have copied the
		// typed value across first.
		string trimmedName = NameText.text.Trim();

		if (string.IsNullOrEmpty(trimmedName)) {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("screenname_enter"), FlyupTextBehavior.DEFAULT, "FlyupText");
			return;
		}

		// Rejects these placeholder wordings in any letter case, so "select name" is refused as
		// well.
		if (trimmedName.ToUpper() == "SELECT NAME" || trimmedName.ToUpper() == "ENTER A NAME") {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("screenname_enter"), FlyupTextBehavior.DEFAULT, "FlyupText");
			return;
		}

		// Spaces and apostrophes are removed before the profanity check, so "bad word" is tested
		// as "badword".
		if (Util.IsStringProfane(trimmedName.Replace(" ", string.Empty).Replace("'", string.Empty))) {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("screenname_dirty"), FlyupTextBehavior.ERROR, "FlyupText");
			return;
		}

		// The waiting screen stays up until OnNameTaken or OnValidated closes it.
		WaitingScreen.OpenScreen(JB.Loc("loading"));

        SetScreenNameTransaction ssnt = new SetScreenNameTransaction(trimmedName, this);
        ssnt.queue();

        ErrorText.gameObject.SetActive(false);
    }

    public void OnNameTaken() {
        WaitingScreen.CloseScreen(delegate() {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("screenname_taken"), FlyupTextBehavior.ERROR, "FlyupText");
        }); 
    }

    public void OnValidated() {
        // The screen name is stored locally, and chat connects, only after the server has accepted
        // the name and the waiting screen has closed.
        WaitingScreen.CloseScreen(delegate() {
            JB.Milestone("named_guild", null, null, null, null);
            ServiceLocator.Raffle.RecordRaffleTicket("Named your guild");
            GameState.Player.ScreenName = NameText.text;
            ServiceLocator.userIdManager.RecordScreenname(NameText.text); // what the game sends and shows of the player
            ServiceLocator.Chat.DoInitialChatConnect(); // join chat channel with screen name
            Close();
        });
    }
	
}
