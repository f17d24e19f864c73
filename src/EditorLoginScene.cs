/*
 * Lets the tester pick a preset identity: when shown, it hooks every tagged debug button, and a
 * press turns that button's stored names and user ID into the active user profile, then opens the
 * title screen. Chat stays hidden here.
 */
using UnityEngine;

/// <summary>
/// This is for accessing the in-editor testing world
/// </summary>
public class EditorLoginScene : BaseScene
{
	public override void OnShow()
	{
		base.OnShow();

		GameObject[] loginButtonList = GameObject.FindGameObjectsWithTag("DebugIdentityChoice");
		for (int i = 0; i < loginButtonList.Length; i++)
		{
			// Tagged objects without a tk2dButton are skipped rather than failing.
			if (loginButtonList[i].GetComponent<tk2dButton>() != null)
			{
				loginButtonList[i].GetComponent<tk2dButton>().ButtonPressedEvent += DebugScreenController_ButtonPressedEvent;
			}
		}

	}

	private void DebugScreenController_ButtonPressedEvent(tk2dButton source)
	{
		EditorLoginScreenButton button = source.gameObject.GetComponent<EditorLoginScreenButton>();
		GameLog.debug("Picked " + button.FbUserId);

		SocialNetworkUser socialNetworkUser = new SocialNetworkUser();
		socialNetworkUser.FirstName = button.FirstName;
		socialNetworkUser.LastName = button.LastName;

		socialNetworkUser.PlatformUserID = button.FbUserId;

		// The full name joins both parts with one space, so "Ann" and "Lee" give "Ann Lee".
		socialNetworkUser.FullName = socialNetworkUser.FirstName + " " + socialNetworkUser.LastName;
		GameState.UserProfile = socialNetworkUser;

		ServiceLocator.currentScreen.ChangeScreens("TitleScreen");
	}

	/// <summary>
	/// Should we show the chat in this scene? 
	/// </summary>
	/// <returns>False</returns>
	public override bool ShowChat()
	{
		return false;
	}
}
