/*
 * Asks the player whether to start a new game or load the game tied to their platform account,
 * then stores the chosen credentials. Setup records which case applies and fills the labels;
 * OnConfirm writes the credentials, saves persistence and queues a rebind transaction.
 */
using UnityEngine;

public class PlatformAlertPopup : PopupBehavior
{
	public UILabel HeaderLabel;

	public UILabel BodyLabel;

	public UILabel ConfirmLabel;

	public UILabel WarnLabel;

	public UILabel AskLabel;

	private bool unboundAccount;

	private string newId;

	private string newHash;

	public void Setup(bool needsNewAccount, string newId, string newHash, string screenName, int level = 0)
	{
		// Kept for OnConfirm, which acts on the same choice and ids.
		unboundAccount = needsNewAccount;
		this.newId = newId;
		this.newHash = newHash;
		HeaderLabel.text = JB.Loc("account_gpgs_header");
		if (needsNewAccount)
		{
			ConfirmLabel.text = JB.Loc("new_game_label");
			BodyLabel.text = JB.Loc("account_gpgs_body2");
		}
		else
		{
			ConfirmLabel.text = JB.Loc("load_label");
			if (string.IsNullOrEmpty(screenName))
			{
				BodyLabel.text = JB.LocWithParams("account_gpgs_body3", Hash.Create("level", level.ToString()));
			}
			else
			{
				BodyLabel.text = JB.LocWithParams("account_gpgs_body", Hash.Create("player", screenName, "level", level.ToString()));
			}
			// The extra warning is set only when no platform account is present.
			if (!ServiceLocator.PlatformGamingNetworkManager.HasPlatformAccount)
			{
				WarnLabel.text = JB.Loc("account_gpgs_subwarn").ApplyMacros();
			}
			if (string.IsNullOrEmpty(screenName))
			{
				AskLabel.text = JB.Loc("account_ask_load");
			}
			else
			{
				AskLabel.text = JB.LocWithParams("account_ask_load_name", Hash.Create("player", screenName));
			}
		}
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void OnConfirm()
	{
		// A new game clears the stored token and platform id; otherwise the values passed to Setup
		// are stored. Persistence is saved before the rebind is queued.
		if (unboundAccount)
		{
			ServiceLocator.persistence.setProperty(UserIdentificationManager.ACCOUNT_AUTH_TOKEN, string.Empty);
			ServiceLocator.persistence.setProperty(UserIdentificationManager.ACCOUNT_PLATFORM_USER_ID, string.Empty);
			ServiceLocator.persistence.saveAll();
		}
		else
		{
			ServiceLocator.persistence.setProperty(UserIdentificationManager.ACCOUNT_AUTH_TOKEN, newHash);
			ServiceLocator.persistence.setProperty(UserIdentificationManager.ACCOUNT_PLATFORM_USER_ID, newId);
			ServiceLocator.persistence.saveAll();
		}
		RebindPlatformIdTransaction rebindPlatformIdTransaction = new RebindPlatformIdTransaction();
		rebindPlatformIdTransaction.queue();
	}
}
