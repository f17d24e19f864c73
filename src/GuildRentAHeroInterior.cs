/*
 * Builds two grids. The first holds the player's own rental slots, sized by the embassy's
 * HeroRentalSlots and filled from GuildMembership.GuildHeroes. The second lists the heroes
 * guildmates offer. Setup reads the slot count and shows the loading label. OnBecameVisible then
 * reloads the guild when member data is stale, or renders directly if nothing has been drawn yet.
 * currentSelectedHeroes mirrors the ids in the slots so AssignHero can refuse duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Interior that shows the player's hero rental slots and the heroes that
/// guildmates have put up for rent.
/// </summary>
public class GuildRentAHeroInterior : IGuildInterior, IHeroSelectInterface
{
	#region public-properties

	public UIGrid RentalScrollPanel;
	public GameObject RentalScrollRoot;
	public UIGrid AlliesScrollPanel;
	public GameObject AlliesScrollRoot;
	
	public GameObject LoadingLabel;

	#endregion

	protected QuestHeroSelectPopup HeroSelect = null;
	protected List<GuildHeroStorageItem> RentalSlots = new List<GuildHeroStorageItem>();

	public List<GameObject> CurrentResults = new List<GameObject>();
	protected List<string> currentSelectedHeroes = new List<string>();
	/// <summary>
	/// Defaults to 1 until Setup replaces it with the embassy template's HeroRentalSlots.
	/// </summary>
	protected int RentalSlotCount = 1;

	public override void Setup(GuildManagementPopup parent)
	{
		// The slot count must be known before the first RenderGuilds, which creates exactly this
		// many slots.
		var embassyEntityId = GameState.Map.Embassy.EntityTemplateId;
		var embassyTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(embassyEntityId);
		RentalSlotCount = embassyTemplate.GetComponent<GuildManagementComponent>().HeroRentalSlots;

		LoadingLabel.SetActive(true);

		base.Setup(parent);
	}

	public override void OnBecameVisible()
	{
		// Pins the allies scroll panel's bottom edge to the parent popup and pivots its content to
		// the top left.
		AlliesScrollRoot.GetComponent<UIPanel>().bottomAnchor.target = Parent.gameObject.transform;
		AlliesScrollRoot.GetComponent<UIPanel>().bottomAnchor.absolute = 0;
		AlliesScrollRoot.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.TopLeft;

		// The comparison is in seconds, because projected server milliseconds are divided by 1000;
		// a timestamp of 1000 triggers a reload once server time passes 1300. Otherwise, an active
		// LoadingLabel means nothing has been rendered since Setup, so the lists are built from
		// cached data.
		if (ServiceLocator.Guilds.MembersUpdateTimestamp + 300 < ((double)ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0f))
		{
			LoadingLabel.gameObject.SetActive(true);
			ServiceLocator.Guilds.MembersDirty = false;
			GuildLoadTransaction txn = new GuildLoadTransaction(GameState.Player.Guild.GuildId);
			// Rendering waits for the load transaction's success callback.
			txn.SuccessCallback = delegate(BaseTransaction transaction) {
				RenderGuilds();
			};
			txn.queue();
		}else if(LoadingLabel.activeSelf)
		{
		  RenderGuilds();
		}
	}

	public void RenderGuilds()
	{
		LoadingLabel.SetActive(false);

		// DestroyImmediate removes the old rows now, unlike Unity's deferred Destroy, so the
		// Reposition calls below lay out only the new rows.
		foreach (var slot in RentalSlots)
		{
			Object.DestroyImmediate(slot.gameObject);
		}
		
		AlliesScrollPanel.gameObject.DestroyAllChildrenRIGHTNOW();
		
		RentalSlots = new List<GuildHeroStorageItem>();
		
		for (var i = 0; i < RentalSlotCount; i++)
		{
			GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildHeroStorageItem");
			var item = go.GetComponent<GuildHeroStorageItem>();
			item.Init(this, i);
			RentalSlots.Add(item);
			RentalScrollPanel.AddChild(go.transform);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
		}
		
		var count = 0;
		currentSelectedHeroes = new List<string>();
		if (GameState.Player.GuildMembership != null && GameState.Player.GuildMembership.GuildHeroes != null)
		{
			foreach (var kvp in GameState.Player.GuildMembership.GuildHeroes)
			{
				// Heroes fill slots in dictionary enumeration order. Any beyond the slot count are
				// neither shown nor recorded as selected, so with 2 slots and 3 stored heroes only
				// the first two appear.
				if (count < RentalSlots.Count)
				{
					currentSelectedHeroes.Add(kvp.Key);
					RentalSlots[count].InitWithHero (kvp.Key, kvp.Value, this, count);
					count++;
				}
			}
		}

		if (GameState.Player.Guild != null && GameState.Player.Guild.SortedMembers != null)
		{
			System.Comparison<GuildHeroDigest> sort = Util.GuildHeroSort;
			List<GuildHeroDigest> sortedDigests = new List<GuildHeroDigest>();
			foreach (var guildMember in GameState.Player.Guild.SortedMembers)
			{
				// Skips the player and takes only the first hero each other guildmate offers.
				// Those heroes are then sorted with Util.GuildHeroSort.
				if (guildMember.UserId != GameState.Authentication.PlatformUserId && guildMember.GuildHeroes.Count > 0)
				{
					foreach (var kvp in guildMember.GuildHeroes)
					{
						sortedDigests.Add(kvp.Value);
						break;
					}
				}
			}
			sortedDigests.Sort(sort);
			foreach (var digest in sortedDigests)
			{
				GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildRentHeroItem");
				var item = go.GetComponent<GuildHeroRentalItem>();
				item.Init(digest);
				AlliesScrollPanel.AddChild(go.transform);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}

			// Guildmates who offer nothing are appended after all offered heroes, as empty rows in
			// roster order.
			foreach (var guildMember in GameState.Player.Guild.SortedMembers)
			{
				if (guildMember.UserId != GameState.Authentication.PlatformUserId && guildMember.GuildHeroes.Count == 0)
				{
					GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildRentHeroItem");
					var item = go.GetComponent<GuildHeroRentalItem>();
					item.InitEmpty(guildMember.ScreenName);
					AlliesScrollPanel.AddChild(go.transform);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
				}
			}
		}

		AlliesScrollPanel.Reposition();
		RentalScrollPanel.Reposition();
	}

	public string CurrentEntityTemplateId()
	{
		return string.Empty;
	}
	
	public string[] CurrentSelectedHeroes()
	{
		return currentSelectedHeroes.ToArray();
	}
	
	public HeroSelectIconType GetHeroSelectIconType()
	{
		return HeroSelectIconType.Attribute;
	}
	
	public void ShowHeroSelect(int index)
	{
		// The picker opens only while HeroSelect is null. The slot index travels through it into
		// AssignHero.
		if (HeroSelect == null)
		{
			HeroSelect = ServiceLocator.UIManager.OpenPopupImmediate<QuestHeroSelectPopup>("QuestHeroSelectPopup", true, false);
			HeroSelect.Setup(this, index, null);
		}
	}

	
	/// <summary>
	/// For adding a donation hero
	/// </summary>
	public void AssignHero(string heroID, int index, QuestHeroSelectItem selectedItem)
	{
		// Refuses a hero that is already in a slot or was the last one donated. In both cases the
		// picker stays open.
		if (currentSelectedHeroes.Contains(heroID))
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("rental_already_staffed"), FlyupTextBehavior.ERROR);
			return;
		}
		if (GameState.Player.LastDonatedHero == heroID)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("rental_cant_redonate"), FlyupTextBehavior.ERROR);
			return;
		}
		HeroSelect.Close();

		currentSelectedHeroes.Add(heroID);
		ServiceLocator.Guilds.StoreHero(heroID);
		// The indexer requires GuildHeroes to contain heroID after StoreHero, otherwise it throws
		// KeyNotFoundException. The digest is refreshed from the player's hero instance before the
		// slot shows it.
		var digest = GameState.Player.GuildMembership.GuildHeroes[heroID];
		digest.InitFromEntityInstance(GameState.Player.Heroes[heroID]);
		RentalSlots[index].InitWithHero(heroID, digest, this, index);

		ServiceLocator.Stats.Count("RentAHero.Donate");

	}

	public void ClaimRentalHero(string heroID)
	{
		WaitingScreen.OpenScreen(JB.Loc("loading"));
		// Raises the waiting screen's panel depth to 20 so it sorts above panels with a lower
		// depth.
		WaitingScreen._instance.gameObject.GetComponent<UIPanel>().depth = 20;
		// Removing the id lets AssignHero's duplicate check accept the hero again.
		currentSelectedHeroes.Remove(heroID);
		ServiceLocator.Guilds.ClaimRentalHero(heroID);
	}

	public bool CanAssignMore()
	{
		return true;
	}

	/// <summary>
	/// Opens the rules popup for hero rentals.
	/// </summary>
	public void OnOpenInfo()
	{
		PopupBehavior pb = ServiceLocator.UIManager.OpenPopupImmediate<PopupBehavior>("GuildRentHeroRules", true, true);
		ServiceLocator.UIManager.OnPopupReady(pb);
	}

	#region IHeroSelectInterface implementation

	public void OnHeroSelectClosed()
	{
	}
	
	public void Close()
	{
	}
	#endregion
}
