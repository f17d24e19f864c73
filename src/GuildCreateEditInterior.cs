/*
 * Panel of the guild popup used to create a guild or edit the player's guild: name, description,
 * join policy, required trophies and sigil. Setup prepares creation and SetupEdit loads an
 * existing guild. Both fill the sigil option grids once and render the current choices. The
 * Current*Option fields are shared state: the arrow handlers cycle trophies and policy, swatch
 * clicks change the shape and colours and re-render the preview, and the create and save handlers
 * read them. Creation validates, opens a waiting screen and queues CreateGuildTransaction with
 * this panel. OnCreationSuccessful and OnCreationFailed close the screen and apply or report the
 * result. Editing queues EditGuildTransaction with OnSaveSuccessful as its success callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildCreateEditInterior : IGuildInterior
{
	public UILabel SigilLabel;
	public UILabel ChangeSigilLabel;
	
	public UILabel NameAllianceLabel;
	public UIInput AllianceName;
	
	public UILabel DescriptionLabel;
	public UIInput Description;
	
	public UILabel AllianceTypeLabel;
	public UILabel AllianceTypeValue;
	
	public UILabel RequiredHonorLabel;
	public UILabel RequiredHonorValue;
	
	public UILabel CreateLabel;
	public UILabel CreateCostLabel;
	public GameObject CreateCostIcon;	
	
	protected RequirementCollection Requirements;
	
	public GameObject EditFooterGO;
	public GameObject CreateEditContainerGO;
	public GameObject EditSigilGO;
	public GameObject CreateFooterGO;
	public GameObject NameBackgroundGO;
	public GameObject SigilContainerGO;
	
	protected int CurrentTrophyOption;
	/// <summary>
	/// The default policy is "Open", the first entry of PolicyOptions.
	/// </summary>
	protected string CurrentPolicyOption = "Open";
	
	protected GuildSigil CurrentSigil;
	/// <summary>
	/// These start empty and are passed to GuildSigil.Render. After each render they are
	/// overwritten with the sigil's actual shape and colours.
	/// </summary>
	protected string CurrentShapeOption = string.Empty;
	protected string CurrentBackgroundOption = string.Empty;
	protected string CurrentForegroundOption = string.Empty;
	
	protected bool IsEdit;	
	/// <summary>
	/// Set once the three option grids have been filled, so a second Setup or SetupEdit does not
	/// add duplicate items.
	/// </summary>
	protected bool HasSetupOptions;	

	protected Callback CancelCallback;
	protected Callback EditSavedCallback;
	
	public GameObject SigilPreviewGO;
	public UILabel SigilChoosePatternLabel;
	
	public GameObject SigilGridContainer;
	public UIGrid SigilGrid;
	
	public UILabel ChooseBackgroundLabel;
	public GameObject BackgroundGridContainer;
	public UIGrid BackgroundGrid;

	public UILabel ChooseForegroundLabel;
	public GameObject ForegroundGridContainer;
	public UIGrid ForegroundGrid;
	
	protected GuildSigil PreviewSigil;
	
	protected List<int> m_TrophyOptions;
	
	protected List<string> m_PolicyOptions;
	
	protected List<GuildSigilSelectItem> SigilOptions;
	protected List<GuildColorSelectItem> BackgroundOptions;
	protected List<GuildColorSelectItem> ForegroundOptions;
	
	public override void Setup(GuildManagementPopup parent)
	{
		base.Setup(parent);

		// The fields are not focused automatically. The click handlers clear the prompt text and
		// call ForceSelect.
		Description.suppressSelect = true;
		AllianceName.suppressSelect = true;

		NameBackgroundGO.SetActive(true);
		EditFooterGO.SetActive(false);
		CreateFooterGO.SetActive(true);
		
		IsEdit = false;
				
		DoLocalization();
		SetupCost();
		// The option grids are filled only once per interior, shared with SetupEdit.
		if (!HasSetupOptions)
		{
			PopulateSigilOptions();
			HasSetupOptions = true;
		}
		
		RenderCurrentSigilOption();
		RenderCurrentTrophyOption();
		RenderCurrentPolicyOption();		
	}
	
	public void SetupEdit(Guild guild, Callback cancelCallback, Callback editSavedCallback)
	{
		IsEdit = true;
		CancelCallback = cancelCallback;
		EditSavedCallback = editSavedCallback;
		
		// DoLocalization resets the name and description to prompt text, so it must run before the
		// guild's values are written below.
		DoLocalization();
		
		Description.suppressSelect = true;
		AllianceName.suppressSelect = true;
		
		NameBackgroundGO.SetActive(false);
		EditFooterGO.SetActive(true);
		CreateFooterGO.SetActive(false);
		AllianceName.value = guild.GuildName;
		// The name collider is turned off so the name cannot be edited. EditGuildTransaction is
		// never given a name.
		AllianceName.gameObject.GetComponent<BoxCollider>().enabled = false;

	    Description.value = Description.defaultText = guild.Description; 
		
		CurrentPolicyOption = guild.Policy;
		CurrentTrophyOption = guild.RequiredTrophies;
		CurrentShapeOption = guild.Herald;
		CurrentBackgroundOption = guild.HeraldColorChoice;
		CurrentForegroundOption = guild.HeraldForegroundColorChoice;
		
		SetupCost();

		if (!HasSetupOptions)
		{
			PopulateSigilOptions();
			HasSetupOptions = true;
		}		
	
		RenderCurrentSigilOption();
		RenderCurrentTrophyOption();
		RenderCurrentPolicyOption();
	}

	public void RenderCurrentSigilOption()
	{
		// The previous sigil is destroyed first, so the container holds only one rendered sigil.
		if (CurrentSigil != null)
		{
			GameObject.Destroy(CurrentSigil.gameObject);
		}
		
		CurrentSigil = GuildSigil.Render(SigilContainerGO, CurrentShapeOption, CurrentBackgroundOption, CurrentForegroundOption);
		
		// The values Render chose are written back, so the option fields match what is shown.
		CurrentShapeOption = CurrentSigil.Shape;
		CurrentBackgroundOption = CurrentSigil.BackgroundColor;
		CurrentForegroundOption = CurrentSigil.ForegroundColor;
	}
	
	public void RenderPreviewSigilOption()
	{
		if (PreviewSigil != null)
		{
			GameObject.Destroy(PreviewSigil.gameObject);
		}

		// The preview lives in a separate container from the main sigil and is replaced the same
		// way. The values it settles on are then highlighted in the grids.
		PreviewSigil = GuildSigil.Render(SigilPreviewGO, CurrentShapeOption, CurrentBackgroundOption, CurrentForegroundOption);
		
		CurrentShapeOption = PreviewSigil.Shape;
		CurrentBackgroundOption = PreviewSigil.BackgroundColor;
		CurrentForegroundOption = PreviewSigil.ForegroundColor;
				
		SetSelectedPreviewOptions();
	}
	
	public void DoLocalization()
	{
		SigilLabel.text = JB.Loc("guild_choose_your_sigil");
		
		if (IsEdit) 
		{
			NameAllianceLabel.text = JB.Loc("guild_alliance_name");
		}
		else 
		{
			NameAllianceLabel.text = JB.Loc("guild_name_your_alliance");
		}
		
		
		// Both fields start with their prompt text. The click handlers, Validate and the submit
		// handlers treat that text as empty.
		AllianceName.value = AllianceName.defaultText = JB.Loc("guild_name_alliance_prompt");
		
		DescriptionLabel.text = JB.Loc("guild_description");
		Description.value = Description.defaultText = JB.Loc("guild_description_prompt");
		
		AllianceTypeLabel.text = JB.Loc("guild_alliance_type");
		
		RequiredHonorLabel.text = JB.Loc("guild_required_honor");
		
		CreateLabel.text = JB.Loc("guild_create_label");
		
		ChangeSigilLabel.text = JB.Loc("guild_change_sigil");
		
		ChooseBackgroundLabel.text = JB.Loc("guild_sigil_choose_background");
		
		ChooseForegroundLabel.text = JB.Loc("guild_sigil_choose_foreground");
		
		SigilChoosePatternLabel.text = JB.Loc("guild_sigil_choose_pattern");
	}	
	
	public void SetupCost()
	{
		Requirements = MasterTuningComponent.GetRequirements("GuildCreation");
		
		List<Requirement> purchaseReqs = Requirements.GetResourcesRequired("Purchase");
		
		// Expects at least one "Purchase" requirement and shows only the first. A value of 1500 is
		// shown by ToString("N0") as "1,500" in the current culture.
		Requirement purchaseReq = purchaseReqs[0];	

		string costResource = purchaseReq.CounterName;
		
		int cost = (int)purchaseReq.Value;
				
		CreateCostLabel.text = cost.ToString("N0");

		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(purchaseReq.CounterName);
		
		if (template != null)
		{
			AssetComponent ac = template.GetComponent<AssetComponent>();
			if (ac != null)
			{	
				ServiceLocator.ResourceCache.Create(
					ac.Icon, 
					CreateCostIcon, 
					delegate (GameObject go) {
						
						// The icon loads through this callback. A null result is ignored, and a
						// loaded icon is drawn at the cost label's depth.
						if (go != null) {
							CreateCostIcon.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;							
							go.GetComponent<UIWidget>().depth = CreateCostLabel.depth;						
						}
					}
				);				
			}
			else
			{
				GameLog.warn("AssetComponent not found for " + purchaseReq.CounterName);
			}
				
		}
	}

	/// <summary>
	/// The list is rebuilt on every access and filtered by the player's trophies. It offers 0, 200
	/// to 800 in steps of 200, then 1000 to 4000 in steps of 100. With 1050 trophies the list is 0,
	/// 200, 400, 600, 800, 1000.
	/// </summary>
	public List<int> TrophyOptions
	{
		get
		{
			if (m_TrophyOptions == null)
			{
				m_TrophyOptions = new List<int>();
			}
			
			m_TrophyOptions.Clear();
			
			AddTrophyOption(0);		
			AddTrophyOption(200);		
			AddTrophyOption(400);		
			AddTrophyOption(600);		
			AddTrophyOption(800);	
			
			for (int mod = 1000; mod <= 4000; mod += 100)
			{
				AddTrophyOption(mod);			
			}
			
			return m_TrophyOptions;
		}
	}
	
	private void AddTrophyOption(int option)
	{
		// 0 is always added, so the list is never empty.
		if (option == 0 || GameState.Player.GetResourceValue("e_resource_pvp_trophy") >= option)
		{
			m_TrophyOptions.Add(option);
		}
	}
	
	/// <summary>
	/// Rebuilt on every access with the two fixed policies, "Open" then "Invite".
	/// </summary>
	public List<string> PolicyOptions
	{
		get
		{
			if (m_PolicyOptions == null)
			{
				m_PolicyOptions = new List<string>();
			}
			
			m_PolicyOptions.Clear();
			
			m_PolicyOptions.Add("Open");		
			m_PolicyOptions.Add("Invite");				
			
			return m_PolicyOptions;
		}
	}
	
	public void RenderCurrentPolicyOption()
	{
		AllianceTypeValue.text = JB.Loc("guild_policy_option_" + CurrentPolicyOption);
	}
	
	public void RenderCurrentTrophyOption()
	{
		// Zero or below shows the "any" text; 1200 shows "1,200+".
		if (CurrentTrophyOption <= 0)
		{
			RequiredHonorValue.text = JB.Loc("guild_trophies_any");
		}
		else
		{
			RequiredHonorValue.text = CurrentTrophyOption.ToString("N0") + "+";
		}
	}
	
	public void OnAllianceNameClicked()
	{	
		// The prompt text is cleared on the first click, but text the player typed is kept.
		if (AllianceName.value == AllianceName.defaultText)
		{
			AllianceName.value = string.Empty;
		}
		
		AllianceName.ForceSelect();
	}
	
	public void OnDescriptionClicked()
	{	
		if (Description.value == Description.defaultText)
		{
			Description.value = string.Empty;
		}
		
		Description.ForceSelect();
	}
	
	public void OnIncreaseHonorClicked()
	{
		// A value missing from the list starts from index 0. Increasing stops at the last entry:
		// with [0, 200, 400], 400 stays 400.
		int currentIndex = 0;

		if (TrophyOptions.Contains(CurrentTrophyOption))
		{
			currentIndex = TrophyOptions.IndexOf(CurrentTrophyOption);
		}
		
		if (currentIndex < TrophyOptions.Count - 1)
		{
			currentIndex++;
		}
		
		CurrentTrophyOption = TrophyOptions[currentIndex];
		
		RenderCurrentTrophyOption();
	}
	
	public void OnDescreaseHonorClicked()
	{
		int currentIndex = 0;
		
		if (TrophyOptions.Contains(CurrentTrophyOption))
		{
			currentIndex = TrophyOptions.IndexOf(CurrentTrophyOption);
		}
		
		// Decreasing wraps around: with [0, 200, 400], 0 becomes 400. A value missing from the
		// list is treated as index 0 and also goes to the last entry.
		if (currentIndex > 0)
		{
			currentIndex--;
		}
		else
		{
			currentIndex = TrophyOptions.Count - 1;
		}
		
		CurrentTrophyOption = TrophyOptions[currentIndex];
		
		RenderCurrentTrophyOption();
	}
	
	public void OnAllianceTypeLeftClicked()
	{		
		int currentIndex = 0;
		
		if (PolicyOptions.Contains(CurrentPolicyOption))
		{
			currentIndex = PolicyOptions.IndexOf(CurrentPolicyOption);
		}
		
		// Left wraps from "Open" to "Invite", while right stops at "Invite".
		if (currentIndex > 0)
		{
			currentIndex--;
		}
		else
		{
			currentIndex = PolicyOptions.Count - 1;
		}
		
		CurrentPolicyOption = PolicyOptions[currentIndex];
		
		RenderCurrentPolicyOption();
	}
	
	public void OnAllianceTypeRightClicked()
	{	
		int currentIndex = 0;
		
		if (PolicyOptions.Contains(CurrentPolicyOption))
		{
			currentIndex = PolicyOptions.IndexOf(CurrentPolicyOption);
		}
		
		if (currentIndex < PolicyOptions.Count - 1)
		{
			currentIndex++;
		}
		
		CurrentPolicyOption = PolicyOptions[currentIndex];
		
		RenderCurrentPolicyOption();
	}
	
	public bool Validate(bool isCreate)
	{
		bool isValid = true;
		
		// The cost is checked only when creating. On failure the out-of-resource dialog gets the
		// required deltas, this panel and the method name "OnCreateGuildClicked".
		if (isCreate && !Requirements.Check("Purchase").Success) 
		{
			Dictionary<string, int> costs = Requirements.GetConsumeDeltas("Purchase");
			
			ServiceLocator.UIManager.ShowOutOfResource(costs, "guild", "create", this, "OnCreateGuildClicked");
			return false;
		}

		string allianceName = AllianceName.value.Trim();
		
		// The prompt text and a blank name are rejected. So is any name under 4 characters after
		// trimming: "  abc " has 3 and fails.
		if (allianceName == JB.Loc("guild_name_alliance_prompt") || allianceName == string.Empty)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_validation_failed_EnterName"), FlyupTextBehavior.ERROR);
			return false;
		}
		
		if (AllianceName.value.Trim().Length < 4)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_validation_failed_EnterNameLength"), FlyupTextBehavior.ERROR);
			return false;
		}
		
		if (isCreate) 
		{
			// Only a new name is checked for profanity, but the description is checked in both
			// modes.
			if (Util.IsStringProfane(allianceName))
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_validation_failed_AllianceNameProfane"), FlyupTextBehavior.ERROR);
				return false;
			}
		}
		
		string description = Description.value;
		
		if (Util.IsStringProfane(description)) 
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_validation_failed_DescriptionProfane"), FlyupTextBehavior.ERROR);
			return false;
		}
		
		return isValid;
	}
	
	public void OnCreateGuildClicked()
	{
		string name = AllianceName.value.Trim();
		string shape = CurrentShapeOption;
		string background = CurrentBackgroundOption;
		string foreground = CurrentForegroundOption;
		string description = Description.value;
		
		// A description still equal to the prompt, ignoring surrounding spaces, is sent as empty.
		if(description.Trim() == JB.Loc("guild_description_prompt").Trim()){
			description = string.Empty;
		}
		
		string policy = CurrentPolicyOption;
		string motd = JB.Loc("guild_motd_default");
		int trophies = CurrentTrophyOption;
		
		if (!Validate(true)) 
		{
			return;
		}
		
		// This waiting screen is closed by OnCreationSuccessful or OnCreationFailed.
		WaitingScreen.OpenScreen(JB.Loc("loading"));
	
		var xact = new CreateGuildTransaction(name, shape, background, foreground, description, policy, trophies, motd, this);
		
		xact.queue();
	}
	
	public void OnSaveEditClicked()
	{
		string name = AllianceName.value.Trim();
		string shape = CurrentShapeOption;
		string background = CurrentBackgroundOption;
		string foreground = CurrentForegroundOption;
		string description = Description.value;
		
		if(description.Trim() == JB.Loc("guild_description_prompt").Trim()){
			description = string.Empty;
		}
		
		string policy = CurrentPolicyOption;
		
		int trophies = CurrentTrophyOption;
		
		if (!Validate(false)) 
		{
			return;
		}
		
		WaitingScreen.OpenScreen(JB.Loc("loading"));
	
		// No name is sent, which matches the name field being locked in edit mode.
		var xact = new EditGuildTransaction(shape, background, foreground, description, policy, trophies);
		
		xact.SuccessCallback = OnSaveSuccessful;
		
		xact.queue();
	}
	
	public void OnSaveSuccessful(BaseTransaction bxact)
	{
		EditGuildTransaction xact = bxact as EditGuildTransaction;
		
		WaitingScreen.CloseScreen( delegate() {
			// Checked only after the waiting screen has closed. On success the local guild copy is
			// updated from this panel's fields and the sigil is marked dirty. On failure the error
			// message is used to build the localisation key.
			if (xact.Successful)
			{
				ServiceLocator.Guilds.GuildSigilDirty = true;
				string name = AllianceName.value.Trim();
				string shape = CurrentShapeOption;
				string background = CurrentBackgroundOption;
				string foreground = CurrentForegroundOption;
				string description = Description.value;
	
				string policy = CurrentPolicyOption;

				int trophies = CurrentTrophyOption;
				
				GameState.Player.Guild.Description = description;
				GameState.Player.Guild.Policy = policy;
				GameState.Player.Guild.RequiredTrophies = trophies;
				GameState.Player.Guild.Herald = shape;
				GameState.Player.Guild.HeraldColorChoice = background;
				GameState.Player.Guild.HeraldForegroundColorChoice = foreground;
				
				ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_edit_successful", Hash.Create("guildName", GameState.Player.Guild.GuildName)));
				
				// Called without a null check, so SetupEdit must have set it first. The same holds
				// for CancelCallback in OnEditCancelClicked.
				EditSavedCallback();
			}
			else
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_edit_failed_reason_" + xact.ErrorMessage));
			}
		});
	}
	
	public void OnEditCancelClicked()
	{
		CancelCallback();		
	}
	
	public void OnCreationSuccessful(Guild guild) 
	{
		// Counted right away; everything else waits until the waiting screen has closed.
		ServiceLocator.Stats.Count("guild", "create");
		
		WaitingScreen.CloseScreen( delegate() {			
			
			ServiceLocator.Guilds.GuildSigilDirty = true;
			
			// The purchase cost is taken only on success, using the requirements loaded by the
			// last SetupCost.
			Requirements.Process("Purchase");
			
			GameState.Player.Guild = guild;
			GameState.Player.GuildMembership = guild.GetGuildMember(GameState.Authentication.PlatformUserId);

            // The timestamp is stored in seconds, converted from projected server milliseconds.
            ServiceLocator.Guilds.MembersUpdateTimestamp = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
			
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_creation_successful", Hash.Create("guildName", guild.GuildName)));
			
			// The current popup is closed and a fresh guild popup is queued and set up for the new
			// guild.
			Parent.Close();
			
			GuildManagementPopup guildPopup = ServiceLocator.UIManager.QueuePopup<GuildManagementPopup>("GuildPopup", true, true);      	
    		
            guildPopup.Setup(string.Empty);
            ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");
			ServiceLocator.Chat.JoinGuildChat(guild.RealTimeChannel);			
		});
	}
	
	public void OnCreationFailed(string reason) 
	{
		WaitingScreen.CloseScreen( delegate() {
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_creation_failed_" + reason), FlyupTextBehavior.ERROR);			
		});
	}
	
	/// <summary>
	/// Fills the three grids. Each item comes from a prefab ("PatternItem" for shapes, "ColorItem"
	/// for both colour lists), is kept in its list and gets its click handler. Its scale and
	/// position are reset before Reposition lays the grid out.
	/// </summary>
	public void PopulateSigilOptions()
	{
		SigilOptions = new List<GuildSigilSelectItem>();
		
		List<string> allShapes = MasterTuningComponent.Instance.SigilOptions;
		
		foreach (string option in allShapes)
		{
			GameObject itemGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("PatternItem");
			SigilOptions.Add(itemGO.GetComponent<GuildSigilSelectItem>());
			itemGO.GetComponent<GuildSigilSelectItem>().Setup(option, OnSigilOptionClicked);
			SigilGrid.AddChild(itemGO.transform);
			itemGO.transform.localScale = Vector3.one;
			itemGO.transform.localPosition = Vector3.zero; 
		}
		
		SigilGrid.Reposition();
		
		BackgroundOptions = new List<GuildColorSelectItem>();
		
		List<string> allBackgroundColors = MasterTuningComponent.Instance.SigilBackgroundColorOptions;
		
		foreach (string option in allBackgroundColors)
		{
			GameObject itemGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ColorItem");
			BackgroundOptions.Add(itemGO.GetComponent<GuildColorSelectItem>());
			itemGO.GetComponent<GuildColorSelectItem>().Setup(option, OnBackgroundOptionClicked);
			BackgroundGrid.AddChild(itemGO.transform);
			itemGO.transform.localScale = Vector3.one;
			itemGO.transform.localPosition = Vector3.zero; 
		}
		
		BackgroundGrid.Reposition();
		
		ForegroundOptions = new List<GuildColorSelectItem>();
		
		List<string> allForegroundColors = MasterTuningComponent.Instance.SigilForegroundOptions;
		
		foreach (string option in allForegroundColors)
		{
			GameObject itemGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ColorItem");
			ForegroundOptions.Add(itemGO.GetComponent<GuildColorSelectItem>());
			itemGO.GetComponent<GuildColorSelectItem>().Setup(option, OnForegroundOptionClicked);
			ForegroundGrid.AddChild(itemGO.transform);
			itemGO.transform.localScale = Vector3.one;
			itemGO.transform.localPosition = Vector3.zero; 
		}
		
		ForegroundGrid.Reposition();
	}
	
	public void SetSelectedPreviewOptions()
	{
		// Only items whose value equals the preview sigil's value are marked. Duplicate entries in
		// the tuning lists would all be marked.
		foreach (GuildSigilSelectItem option in SigilOptions)
		{
			if (option.Shape == PreviewSigil.Shape)
			{
				option.SetSelected(true);
			}
			else
			{
				option.SetSelected(false);
			}
		}
		
		foreach (GuildColorSelectItem option in BackgroundOptions)
		{
			if (option.ColorSwatch == PreviewSigil.BackgroundColor)
			{
				option.SetSelected(true);
			}
			else
			{
				option.SetSelected(false);
			}
		}
		
		foreach (GuildColorSelectItem option in ForegroundOptions)
		{
			if (option.ColorSwatch == PreviewSigil.ForegroundColor)
			{
				option.SetSelected(true);
			}
			else
			{
				option.SetSelected(false);
			}
		}
	}	
	
	public void OnSigilOptionClicked(GuildSigilSelectItem item)
	{
		// Each click changes a single option and then re-renders the preview, which also updates
		// the highlights.
		CurrentShapeOption = item.Shape;
		
		RenderPreviewSigilOption();
	}
	
	public void OnBackgroundOptionClicked(GuildColorSelectItem item)
	{
		CurrentBackgroundOption = item.ColorSwatch;
		
		RenderPreviewSigilOption();
	}
	
	public void OnForegroundOptionClicked(GuildColorSelectItem item)
	{
		CurrentForegroundOption = item.ColorSwatch;
		
		RenderPreviewSigilOption();
	}
	
	public void OnChangeSigilClicked()
	{
		// Switches to the sigil editor and renders the preview from the current options.
		CreateEditContainerGO.SetActive(false);
		EditSigilGO.SetActive(true);
		
		RenderPreviewSigilOption();
	}
	
	public void OnBackButtonClicked()
	{
		// Going back re-renders the main sigil from the option fields, so choices made in the
		// editor carry over to it.
		CreateEditContainerGO.SetActive(true);
		EditSigilGO.SetActive(false);
		
		RenderCurrentSigilOption();
	}
}
