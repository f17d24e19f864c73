/*
 * Lists every template tagged lto as a developer row showing its surfacing priority and whether
 * its Qualify and Purchase requirement checks pass. Clicking a row sends ShowOffer with the offer
 * id back to this popup. That makes the offer current, closes this popup and queues the offer
 * details popup.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Developer list of every limited time offer, with whether it qualifies and can be bought;
/// choosing one makes it the current offer and opens its offer popup.
/// </summary>
public class DeveloperLTOPopup : PopupBehavior
{
	public UIGrid ScrollPanel;

	public UIPanel ScrollContainer;

	/// <summary>
	/// Both overloads ignore the HUD passed in, so the list is the same whichever HUD opens it.
	/// </summary>
	public void Setup(TownHUD hud)
	{
		doSetup();
	}

	public void Setup(PvpCombatHUD hud)
	{
		doSetup();
	}

	protected void doSetup()
	{
		ScrollContainer.SetRect(ServiceLocator.UIManager.ActiveWidth / 2, 50f, ServiceLocator.UIManager.ActiveWidth, 500f);

		ScrollPanel.gameObject.DestroyAllChildrenRIGHTNOW();
		List<GameObject> offers = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("lto");
		foreach (GameObject offer in offers)
		{
			LimitedTimeOfferComponent lto = offer.GetComponent<LimitedTimeOfferComponent>();
			if (lto == null)
			{
				continue;
			}

			string offerId = lto.GetEntityTemplateId();
			bool qualifies = lto.Requirements.Check("Qualify").Success;
			bool purchasable = lto.Requirements.Check("Purchase").Success;
			// For example, priority 3 that qualifies but cannot be bought reads "Priority 3,
			// qualifies, cannot be bought".
			string description = "Priority " + lto.SurfacingPriority + (qualifies ? ", qualifies" : ", does not qualify") + (purchasable ? ", can be bought" : ", cannot be bought");

			GameObject row = ServiceLocator.ResourceCache.FetchPrefabFromDisk("DeveloperItem");
			DeveloperItemEntry entry = row.GetComponent<DeveloperItemEntry>();
			entry.Init(gameObject, "ShowOffer", offerId, description);
			// With Parameter set, the row's click sends ShowOffer with the offer id; without it
			// the message would carry no argument.
			entry.Parameter = offerId;
			row.name = "Dev_" + offerId;
			ScrollPanel.gameObject.AddChild(row);
			row.transform.localScale = Vector3.one;
		}
		ScrollPanel.Reposition();

		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void ShowOffer(string offerId)
	{
		LimitedTimeOfferComponent lto = ServiceLocator.EntityTemplates.getEntityTemplateByName(offerId).GetComponent<LimitedTimeOfferComponent>();
		ServiceLocator.LtoManager.CurrentOffer = lto;
		Close();

		LTODetailsPopup popup = ServiceLocator.UIManager.QueuePopup<LTODetailsPopup>("LTOPopup", true, false, -1);
		popup.Setup(lto);
	}
}
