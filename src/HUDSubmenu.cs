/*
 * Runs a slide-out side menu with count badges and buttons that open popups. OnNubClicked slides
 * the container between XPositionIn and XPositionOut by tweening its left anchor offset.
 * m_IsTweening blocks new slides and badge refreshes until OnAnimationComplete clears it and
 * schedules a refresh. Refresh adds the pending inbox items, unseen messages and any available
 * video into one badge on the nub. Most button handlers first deselect the map's active fixture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HUDSubmenu : MonoBehaviour
{
	public UIWidget Container;

	public float XPositionIn;

	public float XPositionOut;

	public float TweenDuration;

	public Collider BGCollider;

	public GameObject BadgeGO;

	public UILabel BadgeUILabel;

	public GameObject MOTDRoot;

	public GameObject MOTDBadge;

	public UILabel MOTDLabel;

	public GameObject InboxRoot;

	public GameObject InboxBadge;

	public UILabel InboxLabel;

	public GameObject DailyBonusRoot;

	public GameObject WatchLabel;

	public GameObject WatchToEarnRoot;

	public GameObject WatchToEarnBadge;

	public GameObject WatchToEarnBadge2;

	public GameObject WatchToEarnLabel;

	public GameObject IntercepterGO;

	/// <summary>
	/// Set when a slide starts, not when it ends.
	/// </summary>
	protected bool m_IsOut;

	protected bool m_IsTweening;

	public bool IsOut => m_IsOut;

	/// <summary>
	/// Skipped mid-slide, because the slide's completion refreshes anyway. The nub total counts
	/// inbox items plus unseen messages plus one for an available video: 2 items, 3 messages and a
	/// video show 6.
	/// </summary>
	public void Refresh()
	{
		if (!m_IsTweening)
		{
			int num = ServiceLocator.Inbox.ItemCount;
			if (num > 0)
			{
				InboxBadge.SetActive(value: true);
				InboxLabel.text = num.ToString("N0");
			}
			else
			{
				InboxBadge.SetActive(value: false);
			}
			int num2 = num;
			int numberOfUnseenMOTDs = GameState.NumberOfUnseenMOTDs;
			if (numberOfUnseenMOTDs > 0)
			{
				num2 += GameState.NumberOfUnseenMOTDs;
				MOTDLabel.text = GameState.NumberOfUnseenMOTDs.ToString("N0");
				MOTDBadge.SetActive(value: true);
			}
			else
			{
				MOTDBadge.SetActive(value: false);
			}
			if (ServiceLocator.VideoAds.IsVideoAvailable())
			{
				num2++;
				WatchToEarnBadge.SetActive(value: true);
				WatchToEarnLabel.GetComponent<UILabel>().text = ServiceLocator.VideoAds.WatchToEarnGrant.ToString("N0");
				WatchToEarnRoot.GetComponent<UIButton>().isEnabled = true;
				WatchToEarnBadge2.SetActive(value: true);
				// The watch label moves down 10 units while a video is available and returns to 0
				// otherwise.
				WatchLabel.transform.localPosition = new Vector3(-33f, -10f, 0f);
			}
			else
			{
				WatchLabel.transform.localPosition = new Vector3(-33f, 0f, 0f);
				WatchToEarnRoot.GetComponent<UIButton>().isEnabled = false;
				WatchToEarnBadge.SetActive(value: false);
				WatchToEarnBadge2.SetActive(value: false);
			}
			if (num2 > 0)
			{
				// The nub badge is only switched on while the menu is in. While the menu is out,
				// just its count text updates.
				if (!IsOut)
				{
					BadgeGO.SetActive(value: true);
					BadgeGO.GetComponent<UISprite>().SetDirty();
					BadgeGO.transform.localPosition = new Vector3(-5f, 28f, 0f);
				}
				BadgeUILabel.text = num2.ToString("N0");
			}
			else
			{
				BadgeGO.SetActive(value: false);
			}
			// The daily bonus button's enabled state later decides what OnDailyBonusClicked does.
			DailyBonusRoot.GetComponent<UIButton>().isEnabled = ServiceLocator.DailyBonusManager.CanViewDailyBonus();
		}
	}

	/// <summary>
	/// Returns false while the menu is in. Otherwise it casts a ray from the screen point through
	/// the HUD camera and checks the background collider within 1e8 units.
	/// </summary>
	public bool IsFingerOnSubmenu(Vector3 position)
	{
		if (!IsOut)
		{
			return false;
		}
		Ray ray = ServiceLocator.HUDCamera.gameObject.GetComponent<Camera>().ScreenPointToRay(position);
		RaycastHit hitInfo;
		if (BGCollider.Raycast(ray, out hitInfo, 1E+08f))
		{
			return true;
		}
		return false;
	}

	public void OnDailyBonusClicked()
	{
		DeselectActiveFixture();
		if (DailyBonusRoot.GetComponent<UIButton>().isEnabled)
		{
			List<DailyBonusElement> dailyBonuses = ServiceLocator.DailyBonusManager.GetDailyBonuses();
			DailyBonusPopup dailyBonusPopup = ServiceLocator.UIManager.OpenPopupImmediate<DailyBonusPopup>("DailyBonusPopup");
			dailyBonusPopup.Setup(dailyBonuses);
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("daily_bonus_not_available"), FlyupTextBehavior.ERROR, "FlyupText");
		}
	}

	public void DeselectActiveFixture()
	{
		MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		if (mapScene != null)
		{
			mapScene.DeselectActiveFixture();
		}
	}

	public void OnMOTDClicked()
	{
		List<DailyMessageComponent> allDailyMessages = ServiceLocator.MOTDManager.GetAllDailyMessages();
		DeselectActiveFixture();
		if (allDailyMessages != null && allDailyMessages.Count > 0)
		{
			MOTDPopup mOTDPopup = ServiceLocator.UIManager.OpenPopupImmediate<MOTDPopup>("MOTDPopup");
			mOTDPopup.Setup(allDailyMessages);
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("motd_no_message_body"), FlyupTextBehavior.ERROR, "FlyupText");
		}
	}

	public void OnInboxClicked()
	{
		DeselectActiveFixture();
		InboxPopup inboxPopup = ServiceLocator.UIManager.OpenPopupImmediate<InboxPopup>("MailboxPopup");
		inboxPopup.Setup();
	}

	public void OnSettingsClick()
	{
		DeselectActiveFixture();
		ServiceLocator.Stats.Count("ui", "touch", "hud_settings");
		SettingsPopup settingsPopup = ServiceLocator.UIManager.QueuePopup<SettingsPopup>("SettingsPanel", true, false, -1);
		settingsPopup.Init();
	}

	public void OnLocSettingsClick()
	{
		DeselectActiveFixture();
		ServiceLocator.Stats.Count("ui", "touch", "hud_settings");
		LocalizationSettingsPopup localizationSettingsPopup = ServiceLocator.UIManager.QueuePopup<LocalizationSettingsPopup>("LocSettingsPanel", true, false, -1);
		localizationSettingsPopup.Init();
	}

	/// <summary>
	/// Taps during a slide are ignored, so each slide finishes before the next begins.
	/// </summary>
	public void OnNubClicked()
	{
		if (!m_IsTweening)
		{
			if (IsOut)
			{
				TweenBackIn();
			}
			else
			{
				TweenOut();
			}
		}
	}

	public void OnW2EClicked()
	{
		DeselectActiveFixture();
		if (ServiceLocator.VideoAds.IsVideoAvailable())
		{
			WaitingScreen.OpenScreen(JB.Loc("loading"));
			ServiceLocator.VideoAds.PlayVideo(HandleVideoResults);
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("w2e_not_available_body"), FlyupTextBehavior.ERROR, "FlyupText");
		}
	}

	/// <summary>
	/// When the player is not signed in, this only starts authentication and leaves the menu open.
	/// </summary>
	public void OnCheevosClicked()
	{
		if (!ServiceLocator.PlatformGamingNetworkManager.IsSignedIn())
		{
			ServiceLocator.PlatformGamingNetworkManager.HardAuthenticate();
		}
		else
		{
			PlayGameServices.showAchievements();
			Retract();
		}
	}

	/// <summary>
	/// Runs whatever the outcome. It refreshes once the waiting screen has closed, so the video
	/// badge and grant reflect the new availability.
	/// </summary>
	public void HandleVideoResults(bool successful)
	{
		WaitingScreen.CloseScreen(delegate
		{
			Refresh();
		});
	}

	public void Retract()
	{
		if (IsOut)
		{
			TweenBackIn();
		}
	}

	public void OnHelpButtonClicked()
	{
		SupportPopup supportPopup = ServiceLocator.UIManager.OpenPopupImmediate<SupportPopup>("SupportPopup");
		supportPopup.Setup();
	}

	/// <summary>
	/// Tween update callback; the value is truncated to whole units.
	/// </summary>
	public void UpdateNubPosition(float val)
	{
		Container.leftAnchor.absolute = (int)val;
	}

	/// <summary>
	/// Clears the flag first so that the delayed Refresh is not skipped.
	/// </summary>
	public void OnAnimationComplete()
	{
		m_IsTweening = false;
		this.SetTimeout(0.01f, Refresh);
	}

	/// <summary>
	/// A player without a guild needs the embassy building to open the guild popup; otherwise only
	/// a flyup in the default colour appears. In every case where the popup opens, the menu
	/// retracts.
	/// </summary>
	public void OnAllianceClicked()
	{
		if (GameState.Player.Guild == null)
		{
			if (!GameState.Map.HasBuilding("e_building_embassy_base"))
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_chat_no_guild"), FlyupTextBehavior.DEFAULT, "FlyupText");
				return;
			}
			GuildManagementPopup guildManagementPopup = ServiceLocator.UIManager.OpenPopupImmediate<GuildManagementPopup>("GuildPopup");
			guildManagementPopup.Setup();
			Retract();
		}
		else
		{
			GuildManagementPopup guildManagementPopup2 = ServiceLocator.UIManager.OpenPopupImmediate<GuildManagementPopup>("GuildPopup");
			guildManagementPopup2.Setup();
			Retract();
		}
	}

	/// <summary>
	/// m_IsTweening is set before Refresh, so this Refresh returns early. The nub badge comes back
	/// only with the refresh after the slide ends.
	/// </summary>
	public void TweenBackIn()
	{
		ServiceLocator.SoundManager.SlideIn();
		m_IsTweening = true;
		m_IsOut = false;
		Refresh();
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = XPositionOut;
		hashtable["to"] = XPositionIn;
		hashtable["time"] = TweenDuration;
		hashtable["OnUpdate"] = "UpdateNubPosition";
		hashtable["OnComplete"] = "OnAnimationComplete";
		iTween.ValueTo(base.gameObject, hashtable);
		IntercepterGO.SetActive(value: false);
	}

	public void TweenOut()
	{
		ServiceLocator.SoundManager.SlideOut();
		m_IsTweening = true;
		m_IsOut = true;
		// The badge is hidden here directly, since Refresh does nothing while tweening.
		BadgeGO.SetActive(value: false);
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = XPositionIn;
		hashtable["to"] = XPositionOut;
		hashtable["time"] = TweenDuration;
		hashtable["OnUpdate"] = "UpdateNubPosition";
		hashtable["OnComplete"] = "OnAnimationComplete";
		iTween.ValueTo(base.gameObject, hashtable);
		IntercepterGO.SetActive(value: true);
	}
}
