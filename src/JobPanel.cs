/*
 * Shows one job entry in the jobs popup: its name, level, material cost, remaining daily tries and
 * the reward icons from its loot table. Init resolves the job template and fills the fixed text,
 * then runs Refresh and SetupIcons. Update calls Refresh every frame, so the tries display and
 * cost tint follow player state. Reward icons load asynchronously, and each one is wired to
 * OnGearClicked with its index into gearList. The icon matching the parent's TargetJob gets a
 * spotlight arrow, which is removed when the start button hands the job to
 * JobsPopup.HandleJobStart.
 */
using System.Collections.Generic;
using UnityEngine;

public class JobPanel : MonoBehaviour
{
	public UILabel LevelLabel;
	public UILabel NameLabel;
	public UILabel CapLabel;
	public UILabel CostTitle;
	public UILabel CostValue;
	public UILabel ButtonLabel;
	public UILabel TryAgainLabel;
	public GameObject CostRoot;

	/// <summary>
	/// Slot arrays indexed by reward position; they need at least as many entries as the loot table
	/// has rewards.
	/// </summary>
	public GameObject[] IconRoots;
	public GameObject[] NotificationIcons;
	public GameObject[] SubNotifIcons;
	
	public UISprite[] TryIcons;
	public UILabel TriesLeftLabel;
	public UILabel TriesEmptyLabel;
	
	protected JobsPopup parent;
	protected string jobEtId;
	protected JobComponent jobC;
	/// <summary>
	/// Reward names in icon-slot order, filled by SetupIcons and indexed by OnGearClicked.
	/// </summary>
	protected List<string> gearList;
	/// <summary>
	/// Buttons that currently carry a spotlight arrow, kept so ClearGearArrows can detach them.
	/// </summary>
	protected List<UIButton> buttonsWithArrows;

	
	public void Init( string entityId, JobsPopup parent )
	{
		this.parent = parent;
		jobEtId = entityId;
		buttonsWithArrows = new List<UIButton>();
		// Requires a template with this id carrying a JobComponent; every later method reads jobC.
		jobC = ServiceLocator.EntityTemplates
			.getEntityTemplateByName(jobEtId)
			.GetComponent<JobComponent>();
		
		NameLabel.text = JB.Loc(jobEtId, "Jobs");
		LevelLabel.text = JB.Loc( jobEtId + "_level", "Jobs" );
		
		
		CostValue.text = jobC.MaterialCost.ToString();

		// Refresh runs before the icons load so the tries and cost layout is correct on the first
		// frame.
		Refresh();
		SetupIcons();
	}

	
	protected void Refresh()
	{
		// Example: DailyCap 3 with 1 recorded run gives 2, shown as "2/3" through
		// crypt_tries_label.
		int triesRemaining = jobC.DailyCap - GameState.Player.CheckJobHistory(jobEtId);
		
		// Only tints the cost red when forge materials fall short; the start button stays
		// available, and HandleJobStart does the actual affordability check.
		if( GameState.Player.GetResourceValue("e_resource_forge_materials") < jobC.MaterialCost )
		{
			CostValue.color = new Color( 221 / 255f, 29 / 255f, 29 / 255f );
		}
		else
		{
			CostValue.color = Color.white;
		}
		
		// Only exactly zero takes the exhausted layout; any other value, negative included, shows
		// the start layout.
		if( triesRemaining == 0 )
		{
			ButtonLabel.gameObject.SetActive( false );
			CostRoot.SetActive( false );
			TryAgainLabel.gameObject.SetActive( true );
			TryAgainLabel.text = JB.Loc("forge_refill_label");
			CapLabel.gameObject.SetActive( true );
			TriesEmptyLabel.text = "0/" + jobC.DailyCap;

			string timeUntilReset = GameState.Player.GetLocalTimeForNextJobReset();
			string timeZoneName = GameState.Player.GetTimeZoneName();
			CapLabel.text = JB.LocWithParams( "crypt_try_again_at", Hash.Create( "time", timeUntilReset, "timeZoneCode", timeZoneName ) );
			TriesLeftLabel.gameObject.SetActive( false );
			TriesEmptyLabel.gameObject.SetActive(true);
		}
		else
		{
			ButtonLabel.gameObject.SetActive( true );
			CostRoot.SetActive( true );
			TryAgainLabel.gameObject.SetActive( false );
			CapLabel.gameObject.SetActive( false );
			ButtonLabel.text = JB.Loc("forge_start_label");
			TriesLeftLabel.gameObject.SetActive( true );
			TriesLeftLabel.text = JB.LocWithParams( "crypt_tries_label", Hash.Create( "amount", triesRemaining.ToString("N0"), "max", jobC.DailyCap.ToString("N0") ) );
			TriesEmptyLabel.gameObject.SetActive( false );
		}
	}

	
	/// <summary>
	/// Re-evaluates every frame, so a refill or purchase elsewhere shows up without an explicit
	/// call.
	/// </summary>
	public void Update()
	{
		Refresh();
	}

	
	protected void SetupIcons()
	{
		string lootTable = jobC.LootTable;
		GameObject lootTableEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(lootTable);
		// Without a RollComponent the method warns and returns before any icon is created.
		if ( !lootTableEt.HasComponent<RollComponent>() )
		{
			GameLog.warn("ET: " + lootTable + " doesnt have a RollComponent");
			return;
		}
		gearList = lootTableEt.GetComponent<RollComponent>().GetRewardNames();
		
		
		for(int i = 0; i < gearList.Count; i++ )
		{
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(gearList[i]);
			AssetComponent asC = et.GetComponent<AssetComponent>();
			
			//meant to be shown if you do not have this gear available
			if( GameState.Player.CanUseGear( gearList[i] ) && GameState.Player.GetResourceValue( gearList[i] ) == 0 )
			{
				NotificationIcons[i].SetActive(true);			
			}
			//meant to be shown if you have a craftable, that is not currently available
			else if ( GameState.Player.CanUseCraftable( gearList[i] ) )
			{
				SubNotifIcons[i].SetActive(true);
			}
			
			// A C# for loop shares one variable across iterations, so the copy gives each async
			// callback its own slot index.
			int scopeHack = i;
			// The callback can run after this loop ends; a null result leaves that slot empty.
			ServiceLocator.ResourceCache.Create( asC.FramedIcon, IconRoots[scopeHack], delegate(GameObject go) 
			{
				if( go != null )
				{
					IconRoots[scopeHack].AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					go.GetComponent<UIWidget>().depth = 3;
					
					EventDelegate iconEvent = new EventDelegate();
					iconEvent.target = this;
					iconEvent.methodName = "OnGearClicked";
					// The index is passed by reflection to OnGearClicked(int) when the icon is
					// clicked.
					iconEvent.parameters[0] = new EventDelegate.Parameter(scopeHack);
					
					go.AddComponent<UIButton>().onClick.Add( iconEvent );
					
					BoxCollider iconCollider = go.AddComponent<BoxCollider>();
					// The added collider is what makes the loaded icon receive clicks.
					iconCollider.size = new Vector3(90,90,0);


					// The arrow marks the reward the popup was opened for and is tracked so it can
					// be detached later.
					if ( parent.TargetJob == gearList[scopeHack] ) {
						buttonsWithArrows.Add(go.GetComponent<UIButton>());
						GameObject arrow = go.GetComponent<UIButton>().AttachSpotlightArrow(1, false, 0, 0);
						arrow.transform.setLocalY(41);
						if ( arrow.GetComponentInChildren<UISprite>() != null ) {
							arrow.GetComponentInChildren<UISprite>().depth = 5;
						}
					}
				}
			});
		}
	}
	
	/// <summary>
	/// Re-evaluates the indicators using PotentalRewards positions as slot indexes; each branch
	/// sets both icons so earlier states are overwritten. Called from JobsPopup.RefreshAllPanels.
	/// </summary>
	public void refreshNotifIcons()
	{
		string lootTable = jobC.LootTable;
		GameObject lootTableEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(lootTable);
		if ( !lootTableEt.HasComponent<RollComponent>() )
		{
			GameLog.warn("ET: " + lootTable + " doesnt have a RollComponent");
			return;
		}
		List<RollReward> rewards = lootTableEt.GetComponent<RollComponent>().PotentalRewards;
		
		
		
		for(int i = 0; i < rewards.Count; i++ )
		{
			//meant to be shown if you do not have this gear available
			if( GameState.Player.CanUseGear( rewards[i].Key ) && GameState.Player.GetResourceValue( rewards[i].Key ) == 0 )
			{
				NotificationIcons[i].SetActive(true);	
				SubNotifIcons[i].SetActive(false);
			}
			//meant to be shown if you have a craftable, that is not currently available
			else if ( GameState.Player.CanUseCraftable( rewards[i].Key ) )
			{
				SubNotifIcons[i].SetActive(true);
				NotificationIcons[i].SetActive(false);
			}
			else
			{
				NotificationIcons[i].SetActive(false);
				SubNotifIcons[i].SetActive(false);
			}
		}
	}
	
	
	public void OnButtonClicked()
	{
		// Arrows are cleared before the parent runs its tries and material checks and any popups.
		ClearGearArrows();
		parent.HandleJobStart(jobEtId);
	}

	
	protected void ClearGearArrows () {
		foreach ( UIButton prevButton in buttonsWithArrows ) {
			prevButton.DetatchSpotlightArrow();
		}
		// Replaces the list rather than clearing it; the detached buttons are simply forgotten.
		buttonsWithArrows = new List<UIButton>();
	}

	
	public void OnGearClicked(int index)
	{
		// The index must fall within gearList, which SetupIcons filled in the same order as the
		// icon slots.
		GearStatsPanel gearStats = ServiceLocator.UIManager.OpenPopupImmediate<GearStatsPanel>( "GearStatsPanel", true, false );
		
		//gui panel contextless
		gearStats.InitNoContext(gearList[index]);
		
	}
	
	//doing this outside because OnButtonClick doesnt seem to get recognized inside instantiated objects?
	public void OnGear0Clicked(){	OnGearClicked(0);	}
	public void OnGear1Clicked(){	OnGearClicked(1);	}
	public void OnGear2Clicked(){	OnGearClicked(2);	}
	public void OnGear3Clicked(){	OnGearClicked(3);	}
	public void OnGear4Clicked(){	OnGearClicked(4);	}
}
