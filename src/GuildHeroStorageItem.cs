/*
 * Drives one storage slot for a hero the player has lent to the guild. Init shows the empty state,
 * where a tap asks the parent interior to open hero selection for this slot's index. InitWithHero
 * shows the hero and starts a camped-time label that FixedUpdate refreshes through DeferredUpdate.
 * Once the hero has been stored for MinRentStorageTime seconds or more, the collect button is
 * enabled, and a tap claims the hero through the parent and returns the slot to its empty state.
 */
using System;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

public class GuildHeroStorageItem : MonoBehaviour
{
	public GameObject PopulatedState;
	public GameObject TapToAddLabel;
	public GameObject EmptyFrame;
	public GameObject ChicletFrame;
	public UILabel HeroName;
	public UILabel HeroDescription;
	public UILabel CampedLabel;
	public UILabel RentalLabel;
	public UIButton CollectButton;
	
	protected GuildHeroDigest Digest;
	protected GuildRentAHeroInterior Parent;
	protected GameObject Chiclet;
	protected int Index;
	private int updateCount;

	public void Init(GuildRentAHeroInterior parent, int index)
	{
		Index = index;
		Parent = parent;
		PopulatedState.SetActive(false);
		TapToAddLabel.SetActive(true);
		EmptyFrame.SetActive(true);
	}
	
	public void InitWithHero(string entityId, GuildHeroDigest digest, GuildRentAHeroInterior parent, int index)
	{
		Index = index;
		Parent = parent;
		Digest = digest;
		// The entity id is kept on Digest because claiming later passes Digest.EntityId to the
		// parent.
		Digest.EntityId = entityId;
		
		PopulatedState.SetActive(true);
		TapToAddLabel.SetActive(false);
		EmptyFrame.SetActive(false);

		Chiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
		HeroChiclet chiclet = Chiclet.GetComponent<HeroChiclet>();
		chiclet.Init(GameState.Player.Heroes[entityId], true, false, true);
		ChicletFrame.AddChild(Chiclet);
		Chiclet.transform.localScale = Vector3.one;
		Chiclet.transform.localPosition = Vector3.one;
		
		RentalLabel.text = JB.LocWithParams("rah_rental_label", Hash.Create (new object[] {"current", digest.Usages.ToString("N0"), "total", MasterTuningComponent.Instance.GlobalGuildRentals.ToString("N0")}));
		HeroDescription.text=JB.LocWithParams("level_class_label", Hash.Create (new object[] {"level", digest.Level.ToString("N0"), "class", JB.Loc(digest.EntityTemplateId, "Classes")}));
		DeferredUpdate();
	}
	
	public void FixedUpdate()
	{
		// The counter runs from 0 to 15, so the label refreshes on every sixteenth fixed step
		// rather than on each one.
		if (updateCount == 15) {
			DeferredUpdate();
			updateCount = 0;
		} else {
			updateCount++;
		}
	}
	
	public void DeferredUpdate()
	{
		if (PopulatedState.activeSelf) {
			// Camped seconds are server time in seconds minus StorageTime, capped at
			// MaxRentalTime. For example, 1,000,000 ms now and a StorageTime of 400 give 600 s.
			double timeCamped =  Math.Min(MasterTuningComponent.Instance.MaxRentalTime, ServiceLocator.time.projectedServerTimeInMilliseconds/1000d - Convert.ToDouble(Digest.StorageTime));
			CampedLabel.text = Util.FormatTime(timeCamped, true, false);
			
			// The state checks keep the button from being set again on every refresh, and turning
			// off its collider also blocks taps.
			if (timeCamped < MasterTuningComponent.Instance.MinRentStorageTime && CollectButton.state != UIButtonColor.State.Disabled) {
				CollectButton.SetState(UIButtonColor.State.Disabled, true);
				CollectButton.gameObject.GetComponent<BoxCollider>().enabled = false;
			} else if (timeCamped >= MasterTuningComponent.Instance.MinRentStorageTime && CollectButton.state != UIButtonColor.State.Normal) {
				CollectButton.SetState(UIButtonColor.State.Normal, true);
				CollectButton.gameObject.GetComponent<BoxCollider>().enabled = true;
			}
		}
	}
	
	public void OnTapStorage()
	{
		if (PopulatedState.activeSelf) {
			double timeCamped = ServiceLocator.time.projectedServerTimeInMilliseconds/1000d - Convert.ToDouble(Digest.StorageTime);
			if (timeCamped < MasterTuningComponent.Instance.MinRentStorageTime) {
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("rent_hero_claim_wait"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
			}
			else {
				Parent.ClaimRentalHero(Digest.EntityId);
				Reset();
			}
		}
		else {
			Parent.ShowHeroSelect(Index);
		}
	}
	
	protected void Reset()
	{
		// Removes the hero chiclet before Init puts the slot back in its empty state with the same
		// parent and index.
		Chiclet.DestroyAllChildren();
		Destroy(Chiclet);
		Init(Parent, Index);
	}
}
