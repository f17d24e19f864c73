/*
 * Handles statue blessing. The context menu offers a single Bless button; while a blessing is
 * active its icon is darkened and Update counts the time down each frame until expiry restores it.
 * UpdateInteraction selects "Collect" (which adds god-ray effects) when a blessing is active and
 * "Default" otherwise. BeginBless checks requirements, creates the fixture's blessing data if it
 * is missing, rejects a repeat, and otherwise opens a purchase confirmation whose confirm action
 * names BlessConfirm, which starts the blessing and deselects the fixture.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class BlessInteraction : BaseInteraction
{
	/// <summary>
	/// Cached from the template and persistent data by GetContextMenuButtons and UpdateInteraction,
	/// and read by Update.
	/// </summary>
	protected BlessComponent BlessConfig;
	protected BlessComponentData BlessData;

	/// <summary>
	/// Set only while an open menu shows an active blessing; Update nulls it at expiry, which stops
	/// further label updates.
	/// </summary>
	protected UILabel TimerLabel;
	protected UISprite BlessSprite;
	protected GameObject GodRaysFX;

	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		List<ContextMenuButton> contextMenuButtons = new List<ContextMenuButton>();

		GameObject contextButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
		contextButton.GetComponent<ContextMenuButton>().Init(this, "BeginBless", "Bless");
		GameObject contextIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconStatueActivate");
		contextButton.AddChild(contextIcon);
		contextIcon.transform.localPosition = new Vector3(0f, 0f, 0f);
		contextIcon.transform.localScale = Vector3.one;
		contextIcon.GetComponent<UIWidget>().depth = 2;

		BlessConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId).GetComponent<BlessComponent>();
		EntityPersistentData persistentData = GameState.Map.Fixtures[Controller.EntityId];
		BlessData = persistentData.Blessing;

		if (BlessData != null && BlessData.IsBlessActive(BlessConfig))
		{
			TimerLabel = contextIcon.GetComponentInChildren<UILabel>();
			BlessSprite = contextIcon.GetComponentInChildren<UISprite>();
			BlessSprite.color = new Color(0.21568628f, 0.21568628f, 0.21568628f, 1f);
			// Fills the label immediately instead of waiting for the next frame.
			Update();
		}

		contextMenuButtons.Add(contextButton.GetComponent<ContextMenuButton>());
		return contextMenuButtons;
	}

	public override void UpdateInteraction()
	{
		BlessConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId).GetComponent<BlessComponent>();
		EntityPersistentData persistentData = GameState.Map.Fixtures[Controller.EntityId];
		BlessData = persistentData.Blessing;

		if (BlessData != null && BlessData.IsBlessActive(BlessConfig))
			SetVisualState("Collect");
		else
			SetVisualState("Default");
	}

	protected override void HandleVisualState(string newState)
	{
		switch (newState)
		{
			case "Default": { clearPFX(); } break;
			case "Collect": { addPFX(); } break;
		}
	}
	
	/// <summary>
	/// The effect is created once and kept. Its colour comes from the fourth underscore-separated
	/// segment of the template id: "01" gives blue, and an unlisted segment gives red. The id must
	/// have at least four segments.
	/// </summary>
	protected void addPFX()
	{
		if (GodRaysFX == null)
		{
			string[] tokens = Controller.EntityTemplateId.Split('_');
			switch (tokens[3])
			{
				case "00": GodRaysFX = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/StatueGodRaysRed"); break;
				case "02": GodRaysFX = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/StatueGodRaysYellow"); break;
				case "01": GodRaysFX = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/StatueGodRaysBlue"); break;
				case "03": GodRaysFX = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/StatueGodRaysPurple"); break;
				default: GodRaysFX = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/StatueGodRaysRed"); break;
			}

			Controller.gameObject.AddChild(GodRaysFX);
			GodRaysFX.transform.localScale = Vector3.one;
			GodRaysFX.transform.localPosition = new Vector3(0f, 0f, 5f);
		}
	}

	protected void clearPFX()
	{
	}

	/// <summary>
	/// Runs each frame; at expiry it restores the icon colour, blanks the text and drops the label
	/// reference.
	/// </summary>
	public void Update()
	{
		if (TimerLabel != null)
		{
			if (BlessData != null && BlessData.IsBlessActive(BlessConfig))
			{
				TimerLabel.text = Util.FormatTime(BlessData.GetBlessTimeRemaining(BlessConfig), true, false);
			}
			else
			{
				BlessSprite.color = Color.white;
				TimerLabel.text = string.Empty;
				TimerLabel = null;
			}
		}
	}

	public void BeginBless()
	{
		BlessComponent blessConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId).GetComponent<BlessComponent>();
		EntityPersistentData persistentData = GameState.Map.Fixtures[Controller.EntityId];

		// The requirement check comes first, so a failure leaves the persistent data untouched.
		if (!blessConfig.Requirements.Check("Bless").Success)
		{ 
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("statue_bless_resources_required"), FlyupTextBehavior.ERROR, "FlyupText");
			return;
		}

		BlessComponentData blessData = persistentData.Blessing;
		if (blessData == null)
		{
			blessData = new BlessComponentData();
			persistentData.Blessing = blessData;
		}

		if (blessData.IsBlessActive(blessConfig))
		{ 
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("statue_bless_already_blessed"), FlyupTextBehavior.ERROR, "FlyupText");
		}
		else
		{
			OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
			// Confirming the popup calls BlessConfirm on this object.
			popup.SetupForPurchaseConfirm(JB.Loc("bless_statue_title"), JB.Loc("bless_statue_body"), "e_resource_statue_powerup", 1, this, "BlessConfirm", false);
		}
	}

	public void BlessConfirm()
	{
		BlessComponent blessConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId).GetComponent<BlessComponent>();
		EntityPersistentData persistentData = GameState.Map.Fixtures[Controller.EntityId];

		ServiceLocator.SoundManager.PlayClip("GM_Portal_Activated_01");

		// Plays the activation sound, starts the blessing on the fixture's persistent data, then
		// deselects the fixture.
		blessConfig.BeginBless(persistentData);
		Map.DeselectActiveFixture();
	}
}
