/*
 * Draws a hero portrait tile: a background, a base sprite or icon prefab, a hair overlay, an
 * equipment rim, evolve stars and a status banner. Each Init variant sets widget depths and the
 * background, finds the template's icon path, optionally sets the border, stars and banner, then
 * calls LoadChiclet. LoadChiclet fetches the asset asynchronously through the resource cache and
 * ignores results that arrive after baseName has changed or after the component is destroyed. The
 * Owned flag must be set before SetBase, SetHair and SetEvolveStars run, because those methods
 * read it to decide whether to grey out sprites. SetBanner uses a training-eligibility check when
 * a guild digest is set and the player's hero status otherwise.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HeroChiclet : MonoBehaviour
{
	/// <summary>
	/// Invoked with the chiclet's own GameObject, not the loaded asset, once the loaded asset has
	/// been attached and its depths applied.
	/// </summary>
	public delegate void OnAssetCreatedCallback( GameObject asset );

	public UISprite Background;
	public UISprite Base;
	public UISprite Hair;
	public UISprite Border;
	public GameObject Icon;

	public GameObject DefaultBase;
	public GameObject StarRoot;

	/// <summary>
	/// SetEvolveStars indexes these from 0 up to level - 1, so the array must hold at least as many
	/// stars as the highest level shown. Refresh reads element 0.
	/// </summary>
	public UISprite[] EvolveStars;

	public GameObject BlueBanner;
	public GameObject RedBanner;
	public GameObject GreyBanner;
	public GameObject DefendIcon;
	public UILabel BannerLabel;

	public UILabel LevelLabel;

	public GameObject InjuryOverlay;
	public GameObject CheckMark;

	public GameObject EmptySlotGO;

	/// <summary>
	/// Set by Init, including through InitWithTemplate. The hero-status branch of SetBanner and
	/// ShowHeroDetails dereference it.
	/// </summary>
	public EntityPersistentData  heroData;

    /// <summary>
    /// Opaque black. Every Init variant applies it before loading.
    /// </summary>
    public static Color DEFAULT_BACKGROUND_COLOR = new Color( 0, 0, 0 );

	public HeroLabelMode	LabelMode { get; set; }
	public bool				AtMaxLevel { get; set; }
	public OnAssetCreatedCallback	OnAssetCreated { get; set; }

	/// <summary>
	/// Set only by InitWithGuildHeroDigest. When it is non-null, SetBanner takes the training
	/// branch instead of the hero-status branch.
	/// </summary>
	protected GuildHeroDigest digest;

	/// <summary>
	/// Entity built by InitWithTemplate. While it exists, SetBanner returns without changing
	/// anything. OnDestroy destroys it.
	/// </summary>
	protected GameObject SimulatedHeroGO;
	/// <summary>
	/// Asset name taken from the template's icon path. Base and hair sprite names are built from
	/// it, for example "name_base" and "name_hair_2". LoadChiclet also uses it as a token to reject
	/// stale loads.
	/// </summary>
	protected string baseName;

	/// <summary>
	/// When false, base, hair, stars and sometimes the border are greyed out as they are applied.
	/// </summary>
	protected bool Owned = true;

	/// <summary>
	/// Looks up the player's hero by id and forwards it with the defaults: no stars, no banner,
	/// owned.
	/// </summary>
	public void Init( string entityId )
	{
		Init( GameState.Player.Heroes[ entityId ] );
	}

	/// <summary>
	/// If data is null or its template id is empty, nothing is loaded and only DefaultBase is
	/// shown. Any Base or Hair from an earlier load is left in place.
	/// </summary>
	public void Init( EntityPersistentData data = null,  bool showEvolveStars = false, bool showBanner = false, bool owned = true )
    {
		heroData = data;
		Owned = owned;

		// I need to pass the depth here to the individual chiclet components.
		UpdateDepth( gameObject.GetComponent<UISprite>().depth );

        SetBackground( DEFAULT_BACKGROUND_COLOR );
		
		if( data != null && !string.IsNullOrEmpty( data.EntityTemplateId ) )
		{
			GameObject assetInfo	= ServiceLocator.EntityTemplates.getEntityTemplateByName( data.EntityTemplateId );
			StatisticsComponent statsComponent = assetInfo.GetComponent<StatisticsComponent>();

			string chicletPath = assetInfo.GetComponent<AssetComponent>().Icon;
			baseName = chicletPath.GetAssetName();

			// The equipment level is cast to int to pick a rim sprite (see GetBorderSpriteName).
			SetBorder( (int)heroData.Stats.EquipmentLevel );
			
			if( showEvolveStars )
			{
				SetEvolveStars( (int)heroData.Stats.EvolveLevel );
			}

			if( showBanner )
			{
				// A null status makes SetBanner compute the banner itself, unless a digest has
				// been set earlier.
				SetBanner( null, false, false);
			}
			
			if( DefaultBase != null )
			{
				DefaultBase.SetActive( false );
			}

			// A hair type of 0 leaves the hair overlay hidden.
			LoadChiclet( chicletPath, baseName + "_base", data.Stats.HairType );
		}
		else
		{
			if( DefaultBase != null )
			{
				DefaultBase.SetActive( true );
			}
		}
	}

	/// <summary>
	/// Builds a throwaway hero from the template so the normal Init path can draw it; that object
	/// is destroyed in OnDestroy. Init is called with doesOwn, so it keeps the
	/// Owned value set just above.
	/// </summary>
	public void InitWithTemplate( string etId, bool showEvolveStars = false, bool showBanner = false, bool doesOwn = true )
	{
		Owned = doesOwn;

		// I need to pass the depth here to the individual chiclet components.
		UpdateDepth( gameObject.GetComponent<UISprite>().depth );

        SetBackground( DEFAULT_BACKGROUND_COLOR );
		
		if( !string.IsNullOrEmpty( etId ) )
		{
			GameObject assetInfo = ServiceLocator.EntityTemplates.getEntityTemplateByName( etId );
			// The entity's data is initialized so Init receives populated stats and a template id.
			SimulatedHeroGO = ServiceLocator.EntityTemplates.createEntityByName( etId );
			SimulatedHeroGO.GetData().Initialize( SimulatedHeroGO );

			Init( SimulatedHeroGO.GetData(), showEvolveStars, showBanner, doesOwn );
		}
		else
		{
			if( DefaultBase != null )
			{
				DefaultBase.SetActive( true );
			}
		}
	}

	/// <summary>
	/// Initializes the chiclet from a StatisticsComponent 
	/// (which contains the basic stats for a hero) 
	/// </summary>
	/// <param name="stats"></param>
	public void InitWithStatsComp(StatisticsComponent stats, bool doesOwn = true)
	{
		Owned = doesOwn;

		// I need to pass the depth here to the individual chiclet components.
		UpdateDepth( gameObject.GetComponent<UISprite>().depth );

		SetBackground( DEFAULT_BACKGROUND_COLOR );
		
		// Reads the AssetComponent from the same GameObject that holds the stats. This path does
		// not set heroData, so the border sprite and the stars are left unchanged here.
		GameObject assetInfo	= stats.gameObject.GetComponent<AssetComponent>().gameObject;
		string chicletPath		= assetInfo.GetComponent<AssetComponent>().Icon;
		baseName				= chicletPath.GetAssetName();

		if (!Owned)
		{
			Border.Grayscale();
		}
		
		LoadChiclet( chicletPath, baseName + "_base", stats.HairType );
	}

	/// <summary>
	/// Always applies the border and stars, unlike Init where stars and the banner are optional.
	/// Owned is left as it was.
	/// </summary>
	public void InitWithGuildHeroDigest( GuildHeroDigest digest )
	{
		// I need to pass the depth here to the individual chiclet components.
		UpdateDepth( gameObject.GetComponent<UISprite>().depth );
		
		this.digest = digest;
		SetBackground( DEFAULT_BACKGROUND_COLOR );
		
		if( digest != null && !string.IsNullOrEmpty( digest.EntityTemplateId ) )
		{			
			GameObject assetInfo	= ServiceLocator.EntityTemplates.getEntityTemplateByName( digest.EntityTemplateId );
			StatisticsComponent statsComponent = assetInfo.GetComponent<StatisticsComponent>();
			
			string chicletPath = assetInfo.GetComponent<AssetComponent>().Icon;
			baseName = chicletPath.GetAssetName();

			SetBorder( digest.EquipmentLevel );
			SetEvolveStars( digest.EvolveLevel );
			
			if( DefaultBase != null )
			{
				DefaultBase.SetActive( false );
			}
			
			LoadChiclet( chicletPath, baseName + "_base", digest.HairType );
		}
		else
		{
			if( DefaultBase != null )
			{
				DefaultBase.SetActive( true );
			}
		}
	}

	public void Refresh()
	{
		// Works out whether stars were shown from the first star's active state. Init then runs
		// with no banner and Owned back at its default of true.
		bool evolved = ( StarRoot != null && EvolveStars[ 0 ].gameObject.activeSelf == true );

		Init( heroData, evolved );
	}

	/// <summary>
	/// Layers the parts above the root depth d: base, icon and placeholder at d+1, hair at d+2,
	/// border at d+3, stars and banners at d+4, label at d+5. For example, with d = 10 the hair
	/// gets 12 and the label gets 15.
	/// </summary>
	public void UpdateDepth( int depth )
	{
		//set the depth for the whole gameobject
		gameObject.GetComponent<UISprite>().depth = depth;

		// now update them all to the *total* parent depth + some delta from the top.
		// (in most cases there should be a better way to update these depth values than the
		//  way we are doing it now. )
		if( Base != null )
		{
			Base.depth = depth + 1;
		}
		if( Icon != null )
		{
			Icon.GetComponent<UIWidget>().depth = depth + 1;
		}
		if( DefaultBase != null )
		{
			DefaultBase.GetComponent<UISprite>().depth = depth + 1;
		}
		if( Hair != null )
		{
			Hair.depth = depth + 2;
		}
		if( Border != null )
		{
			Border.depth = depth + 3;
		}
		if( StarRoot != null )
		{
			foreach( UISprite star in EvolveStars )
			{
				star.depth = depth + 4;
			}
		}
		if( BlueBanner != null )
		{
			// RedBanner and BannerLabel are used without null checks, so they must be assigned
			// whenever BlueBanner is.
			BlueBanner.GetComponent<UISprite>().depth = depth + 4;
			RedBanner.GetComponent<UISprite>().depth = depth + 4;

			if (GreyBanner != null) 
			{
				GreyBanner.GetComponent<UISprite>().depth = depth + 4;
			}
			
			if (DefendIcon != null)
			{
				DefendIcon.GetComponent<UISprite>().depth = depth + 4;
			}
			
			BannerLabel.depth = depth + 5;
		}
	}

	/// <summary>
	/// Hides the parts without destroying them. Base and Border must be non-null here. A later
	/// SetBase or SetBorder shows them again.
	/// </summary>
	public void Clear()
	{
		Base.gameObject.SetActive( false );

		if( Hair != null )
		{
			Hair.gameObject.SetActive( false );
		}
		
		Border.gameObject.SetActive( false );

		for( int i = 0; i < EvolveStars.Length; ++i )
		{
			EvolveStars[ i ].gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Nulls each reference after destroying it so that null checks elsewhere skip it. Border and
	/// the stars belong to the tile itself and are kept.
	/// </summary>
	public void DestroyAll()
	{
		if( Base != null ) 
		{
			GameObject.Destroy( Base.gameObject );
			Base = null;
		}

		if( Hair != null )
		{
			GameObject.Destroy( Hair.gameObject );
			Hair = null;
		}

		if( Icon != null )
		{
			GameObject.Destroy( Icon );
			Icon = null;
		}
	}

	public void LoadChiclet( string path, string baseSprite, int hairType )
	{
		// Removes the previous portrait so it doesn't stay visible while the new asset loads.
		DestroyAll();

		// Captures the current name. If another Init changes baseName before this request
		// completes, the callback sees a mismatch and throws its asset away. For example, loading
		// hero A and then hero B quickly discards A's late asset.
		string baseNameAtLoad = baseName;

		ServiceLocator.ResourceCache.Create( 
			path, 
			gameObject,
			delegate( GameObject baseAsset ) 
			{
				// Unity's overloaded equality makes a destroyed component compare equal to null,
				// so a tile destroyed mid-load also discards the asset.
				if( this != null && baseName == baseNameAtLoad )
				{
					// Two loads with the same baseName both pass the check, so the later one
					// clears objects attached by the earlier one.
					DestroyAll();

					if( baseAsset != null )
					{
						// A path containing "icon:" produces a complete prefab that is parented as
						// the icon. Any other path produces one sprite object that serves as both
						// base and hair.
						if( path.Contains("icon:") )
						{
							baseAsset.name = "Icon";
							Icon = baseAsset;
							this.gameObject.AddChild( baseAsset );
							baseAsset.transform.localPosition = Vector3.zero;
							baseAsset.transform.localScale = Vector3.one;
						}
						else
						{
							// Set and position the base hero quickly
							baseAsset.name = "Base";
							Base = baseAsset.GetComponent<UISprite>();
							this.gameObject.AddChild( baseAsset );
							baseAsset.transform.localPosition = Vector3.zero;
							baseAsset.transform.localScale = Vector3.one;
							
							// Stays hidden until SetBase assigns the sprite name and activates it.
							baseAsset.SetActive( false );
							
							// Hair has the same bundle as the base, so it will be destroyed
							// when the base is ejected. We need to create a non autodestroying version.
							GameObject hair = GameObject.Instantiate( baseAsset ) as GameObject;
							if( hair.HasComponent<BundledAssetAutoDestruct>() )
							{
								hair.GetComponent<BundledAssetAutoDestruct>().AutoEject = false;
								GameObject.Destroy( hair.GetComponent<BundledAssetAutoDestruct>() );
							}
							hair.name = "Hair";
							Hair = hair.GetComponent<UISprite>();
							this.gameObject.AddChild( hair );
							hair.transform.localPosition = Vector3.zero;
							hair.transform.localScale = Vector3.one;
							
							hair.SetActive( false );
							
							SetBase( baseSprite );
							SetHair( hairType );
						}

						// The new parts were created after Init applied depths, so depths are
						// applied again here.
						UpdateDepth( this.gameObject.GetComponent<UISprite>().depth );

						if( OnAssetCreated != null )
						{
							OnAssetCreated( this.gameObject );
						}
					}
					else
					{
						GameLog.error( "Could not find chiclet at: " + path );
					}
				}
				else
				{
					// A stale asset is destroyed so it doesn't linger under the tile.
					GameObject.Destroy( baseAsset );
				}
			},
			false
		);
	}

	/// <summary>
	/// Any exception, such as Base being null after an icon load, is caught and logged at debug
	/// level. MakePixelPerfect sizes the sprite to its native size.
	/// </summary>
	public void SetBase( string spriteName )
	{
		try
		{
			Base.spriteName = spriteName;
			Base.gameObject.SetActive( true );

			if (!Owned)
			{
				Base.Grayscale();
			}

			Base.MakePixelPerfect();
		}
		catch( Exception e )
		{
			GameLog.debug( "Could not set base '" + spriteName + "'" );
		}
	}
	
	public void SetSkinTone(Color color)
	{
	}

	/// <summary>
	/// A hairId of 0 hides the overlay. Otherwise the sprite name is built from baseName, for
	/// example "knight" with hairId 3 gives "knight_hair_3". For an owned hero the tint is reset to
	/// white.
	/// </summary>
	public void SetHair( int hairId )
	{
		string hairSpriteName = baseName + "_hair_" + hairId;

		try
		{

			if( hairId == 0 )
			{
				if( Hair != null )
				{
					Hair.gameObject.SetActive( false );
				}
			}
			else
			{
				Hair.spriteName = hairSpriteName;
				Hair.gameObject.SetActive( true );

				if (!Owned)
				{
					Hair.Grayscale();
				}
				else
				{
					Hair.color = Color.white;
				}

				Hair.MakePixelPerfect();
			}
		}
		catch( Exception e )
		{
			GameLog.debug( "Could not set hair '" + hairSpriteName + "'" );
		}
	}

	public void SetLevelLabel( int level )
	{
		LevelLabel.gameObject.SetActive( true );
		// The "N0" format adds group separators according to the current culture, for example 1200
		// becomes "1,200".
		LevelLabel.text = JB.LocWithParams( "level_label", Hash.Create( "level", level.ToString( "N0" ) ) );
	}

	public void EnableCheckMark()
	{
		if( CheckMark != null )
		{
			CheckMark.SetActive( true );
		}
	}

	/// <summary>
	/// Adds the button callback. This script WILL be added a UIButton if
	/// it doesn't already have one.
	/// </summary>
	/// <param name='target'>
	/// Target.
	/// </param>
	/// <param name='method'>
	/// Method.
	/// </param>
	public void AddButtonCallback( MonoBehaviour target, string method )
	{
		// The hero's entity id, or an empty string if there is no data, is bound as the first
		// argument at this moment, so the target method receives one string. Any existing click
		// handlers are replaced.
		EventDelegate extraDel = new EventDelegate();
		extraDel.target = target;
		extraDel.methodName = method;
		extraDel.parameters[0] = new EventDelegate.Parameter(heroData == null ? string.Empty : heroData.EntityId);

		if( !gameObject.HasComponent<UIButton>() )
		{
			UIButton btn = gameObject.AddComponent<UIButton>();
			btn.onClick.Add( extraDel );
		}
		else
		{
			gameObject.GetComponent< UIButton >().onClick.Clear();
			gameObject.GetComponent< UIButton >().onClick.Add( extraDel );
		}
	}

	/// <summary>
	/// Sets the background color of the chiclet and the colors of the button
	/// on hover/press.
	/// </summary>
	/// <param name='backgroundColor'>
	/// Background color.
	/// </param>
	public void SetBackground( Color backgroundColor )
	{
		// The button's hover and pressed colors are set to the same color, so the tile doesn't
		// change tint when touched.
		if( Background == null )
		{
			return;
		}
     
		Background.color = backgroundColor;
     
		UIButton btn = gameObject.GetComponent<UIButton>();
		if( btn != null )
		{
			btn.defaultColor = backgroundColor;
			btn.hover = backgroundColor;
			btn.pressed = backgroundColor;
		}
	}

	public void SetBorder( int level)
	{
		if( Border == null )
		{
			return;
		}

		Border.spriteName = GetBorderSpriteName( level );
		Border.gameObject.SetActive( true );
	}

	public void ClearEvolveStars()
	{
		for( int iStar = 0; iStar < EvolveStars.Length; ++iStar )
		{
			EvolveStars[ iStar ].gameObject.SetActive( false );
		}
	}
	
	/// <summary>
	/// Levels from 0 up to EvolveStars.Length are supported. Star root x = 122 - (level - 1) * 7.5,
	/// so level 1 gives 122, level 3 gives 107 and level 0 gives 129.5.
	/// </summary>
	public void SetEvolveStars( int level )
	{
		if( StarRoot == null )
		{
			return;
		}

		ClearEvolveStars();

		for( int iStar = 0; iStar < level; ++iStar )
		{
			EvolveStars[ iStar ].gameObject.SetActive( true );
			if (!Owned)
			{
				EvolveStars[iStar].Grayscale();
			}
		}

		//Adjust the start to be centered based on evolution level
		StarRoot.transform.setLocalX(122-(level-1)*7.5f);
	}

	/// <summary>
	/// Levels 0 to 9 map to rim sprites. Any other value falls back to the name returned at the
	/// end.
	/// </summary>
	public static string GetBorderSpriteName( int level )
	{
		switch( level )
		{
		case 0: 	return "WhiteRim01@sprite";
		case 1: 	return "GreenRim01@sprite";
		case 2: 	return "GreenRim02@sprite";
		case 3: 	return "BlueRim01@sprite";
		case 4: 	return "BlueRim02@sprite";
		case 5: 	return "BlueRim03@sprite";
		case 6: 	return "PurpleRim01@sprite";
		case 7: 	return "PurpleRim02@sprite";
		case 8: 	return "PurpleRim03@sprite";
		case 9: 	return "PurpleRim04@sprite";
		}

		return "WhiteRim01";
	}

	public void OnDestroy()
	{
		if( SimulatedHeroGO != null )
		{
			UnityEngine.Object.Destroy( SimulatedHeroGO );
		}
	}

	/// <summary>
	/// Checks are made in this order: no banner objects means return; a simulated hero means
	/// return; a digest means a training check; otherwise the hero's status is shown.
	/// </summary>
	public void SetBanner( string status = null, bool showRedBanner = false, bool showGreyBanner = false )
	{
		if( BlueBanner == null )
		{
			return;
		}
		
		if( SimulatedHeroGO != null )
		{
			return;
		}

		// Not actually initialized to hero infact, this is used for training
		if ( digest != null )
		{
			// The maximum level comes from the training point's template, or from its upgrade
			// template when one exists. For example, with point max 20 and upgrade max 30, a hero
			// at level 25 passes.
			EntityPersistentData targetTrainPoint = GameState.Map.GetTrainPointForEntityTemplateId(digest.EntityTemplateId);
			bool heroLevelOk =false;
			if(targetTrainPoint != null)
			{
				int maxLevel = 0;
				GameObject trainPointGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(targetTrainPoint.EntityTemplateId);
				var heroTrainComponent	= trainPointGO.GetComponent<HeroTrainComponent>();
				maxLevel =heroTrainComponent.MaxLevel;
				
				if ( trainPointGO.HasComponent<UpgradeComponent>() )
				{
					GameObject upgradeGO = ServiceLocator.EntityTemplates.getEntityTemplateByName( trainPointGO.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId );				
					var upgradeTrainComponent = upgradeGO.GetComponent<HeroTrainComponent>();
					maxLevel = upgradeTrainComponent.MaxLevel;
				}			
				heroLevelOk = (digest.Level <= maxLevel);
			}

			// if hero is selected as transient
			if(GameState.Player.TransientHeroes.ContainsKey(digest.EntityId)
			    && GameState.Player.TransientHeroes[digest.EntityId].Transient.Uses != 0
			    && GameState.Player.TransientHeroes[digest.EntityId].Transient.EndTime >= ServiceLocator.time.projectedServerTimeInMilliseconds/1000.0)
			{
				return;
			}

			// is hero busy?
			// can this hero train at point? ( level )
			if( !heroLevelOk || digest.IsBusy )
			{
				BannerLabel.gameObject.SetActive( true );
				if (!heroLevelOk )
				{
					BannerLabel.text = JB.Loc("label_level_to_high");
				}
				else
				{
					BannerLabel.text = JB.Loc("label_busy");
				}
			    RedBanner.SetActive( false );
				BlueBanner.SetActive( false );
				if (DefendIcon != null)
				{
					DefendIcon.SetActive(false);
				}
				if (GreyBanner != null) 
				{
					GreyBanner.SetActive( true );
				}
			}

		}
		else
		{
			// Computed here but only used when a status string is given and neither the red nor
			// the grey banner is requested.
			bool isDefending = GameState.Player.IsHeroDefending( heroData.EntityId );
		if ( status == null )
			ServiceLocator.HeroManager.SetHeroStatusLabel(heroData.EntityId, BannerLabel, BlueBanner, RedBanner, GreyBanner, DefendIcon, LabelMode, AtMaxLevel);
		else
		{
			BannerLabel.gameObject.SetActive(true);
			BannerLabel.text = status;

			if( showRedBanner )
			{
				RedBanner.SetActive( true );
				BlueBanner.SetActive( false );
				if (DefendIcon != null)
				{
					DefendIcon.SetActive( false );
				}
				if (GreyBanner != null) 
				{
					GreyBanner.SetActive( false );
				}
			}
			else if ( showGreyBanner )
			{
				RedBanner.SetActive( false );
				BlueBanner.SetActive( false );
				if (DefendIcon != null)
				{
					DefendIcon.SetActive( false );
				}
				if (GreyBanner != null) 
				{
					GreyBanner.SetActive( true );
				}
			}
			else if( isDefending )
			{
				// When the hero is defending, the status label set above is hidden again and only
				// the defend icon shows.
				BannerLabel.gameObject.SetActive(false);
				RedBanner.SetActive( false );
				BlueBanner.SetActive( false );
				if (DefendIcon != null)
				{
					DefendIcon.SetActive( true );
				}
				if (GreyBanner != null) 
				{
					GreyBanner.SetActive( false );
				}
			}
			else
			{
				BlueBanner.SetActive( true );
				RedBanner.SetActive( false );
				if (DefendIcon != null)
				{
					DefendIcon.SetActive( false );
				}
				if (GreyBanner != null) 
				{
					GreyBanner.SetActive( false );
				}
			}
		}
		}
		
	}

	/// <summary>
	/// If no list is given, it defaults to the current hero alone. Opens the training popup for the
	/// training point that holds this hero and records it as the static instance. The close
	/// callback is assigned after ShowBuilding runs.
	/// </summary>
	public void ShowHeroDetails( List<string> heroList = null, int targetLevel = -1, OnTrainingCloseCallback onClose = null )
	{
		if ( heroList == null )
		{
			heroList = new List<string>();
			heroList.Add(heroData.EntityId);
		}
		
		EntityPersistentData trainPoint = GameState.Map.GetTrainPointForHero( heroData.EntityId );
		
		TrainingPopup trainPopup 	= ServiceLocator.UIManager.OpenPopupImmediate<TrainingPopup>( "TrainingPopup", true, true );
		TrainingPopup.Instance =  trainPopup;
		
		trainPopup.ShowBuilding( trainPoint.EntityTemplateId, heroData.EntityId, targetLevel );
		
		trainPopup.TrainingClosedCallback = onClose;
	}

	/// <summary>
	/// Moves the tile to 200 units lower in z than the from object, then tweens it linearly over
	/// 0.2 s to 100 units lower in z than the to object. On completion iTween calls
	/// OnHeroChicletMove with the end scale.
	/// </summary>
	public void MoveAndScale( GameObject from, GameObject to, Vector3 endScale )
	{
		Vector3 fromV	= new Vector3( from.transform.position.x,	from.transform.position.y, from.transform.position.z - 100f );
		Vector3 toV		= new Vector3( to.transform.position.x,		to.transform.position.y, to.transform.position.z - 100f );
		
		gameObject.transform.position = new Vector3( fromV.x - .001f, fromV.y, fromV.z - 100f );
		gameObject.transform.localScale = from.transform.localScale;
		
		iTween.MoveTo( gameObject, iTween.Hash(
			"time", 0.2f,
			"position", toV,
			"easetype", "linear",
			"oncompletetarget", gameObject,
			"oncomplete", "OnHeroChicletMove",
			"oncompleteparams", endScale ) );
	}

	public void OnHeroChicletMove( Vector3 endScale )
	{
		// The scale change runs only after the move has finished, over 0.1 s.
		iTween.ScaleTo( gameObject, iTween.Hash(
			"time", 0.1f,
			"scale", endScale,
			"easetype", "linear" ) );
	}
}
