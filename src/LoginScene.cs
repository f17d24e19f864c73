/*
 * The show, button and update hooks do nothing; only the request callback acts, opening the title
 * screen. Chat is hidden.
 */
using System;
using System.Collections;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

public class LoginScene : BaseScene
{
	#region Loading Screen Version Control

	public override void OnShow()
	{
	}

	/// <summary>
	///  Called when the login button is pressed.
	/// </summary>
	/// <param name="source"></param>
	protected void attemptLogin(tk2dButton source)
	{
	}
	
	protected void onMeCompleteRequest(string path, object result)
	{
		// A null or non-Hashtable result leaves the scene unchanged.
		Hashtable results = result as Hashtable;
		if (results != null)
		{
			ServiceLocator.currentScreen.ChangeScreens("TitleScreen");
		}
	}

	#endregion

	public override void OnUpdate()
	{
	}

	public override bool ShowChat()
	{
		return false;
	}
}
