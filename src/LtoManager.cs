/*
 * Chooses which limited-time offer to surface, records each offer's first showing and runs its
 * in-app purchase. PrioritizeAndPickLTO fills CurrentOffer, and OnPurchaseResults clears it and
 * calls PrioritizeAndPickLTO again. That way a bought offer is replaced by the next qualifying
 * one. The purchase callback is kept in a field between BeginPurchaseLTO and the purchase result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LtoManager {

	public LimitedTimeOfferComponent	CurrentOffer;	//this is the currenly selected LTO to be offered

	public Callback						m_PurchaseCallback;

	public LtoManager() {
	}

	public void Initialize() {
		PrioritizeAndPickLTO();
	}

	/// <summary>
	/// An offer already in CurrentOffer stays unless the last offered template still passes its
	/// Purchase check, which then replaces it. A fresh search runs only while CurrentOffer is null.
	/// </summary>
	public void PrioritizeAndPickLTO() {
		//see if we should revisit an existing offer
		if (!string.IsNullOrEmpty(GameState.Player.LastLTOOffered)) {
			GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.LastLTOOffered, false);
			if (go != null) {
				LimitedTimeOfferComponent ltoc = go.GetComponent<LimitedTimeOfferComponent>();
				if (ltoc && ltoc.Requirements.Check("Purchase").Success) {
					CurrentOffer = ltoc;
				}
			}
		}

		if (CurrentOffer == null) {
			List<LimitedTimeOfferComponent>	availableLTOs = new List<LimitedTimeOfferComponent>();

			//only show offers that qualify for and can be purchased
			List<GameObject> ltoGOs = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("lto");
			foreach (GameObject ltoGO in ltoGOs) {
				LimitedTimeOfferComponent ltoc = ltoGO.GetComponent<LimitedTimeOfferComponent>();
				if (ltoc != null && ltoc.Requirements.Check("Qualify").Success && ltoc.Requirements.Check("Purchase").Success) {
					availableLTOs.Add(ltoc);
				}
			}
			
			if (availableLTOs.Count > 0) {
				// Sorts by SurfacingPriority, highest first: priorities 3, 7 and 5 put the 7 offer
				// at index 0. Equal priorities have no fixed order because List.Sort is not
				// stable.
				availableLTOs.Sort(delegate(LimitedTimeOfferComponent a, LimitedTimeOfferComponent b) {
						return b.SurfacingPriority.CompareTo(a.SurfacingPriority);
				});
				
				CurrentOffer = availableLTOs[0];
			}
		}
	}

	public void RecordLTOOffered(LimitedTimeOfferComponent ltoc) {
		string key = ltoc.GetEntityTemplateId();
		// Only the first showing of each template id is counted, time-stamped in seconds and sent
		// as a view transaction; later showings change nothing.
		if (!GameState.Player.LtoOfferHistory.ContainsKey(key)) {
			ServiceLocator.Stats.Count("lto", "offered", key);

			GameState.Player.LtoOfferHistory[key] = ServiceLocator.time.gameTime/1000d;
			
			RecordLTOViewTransaction transaction = new RecordLTOViewTransaction(key);
			transaction.queue();
		}
	}

	//
	//initiates LTO purchase
	//
	public void BeginPurchaseLTO(LimitedTimeOfferComponent ltoc, string source, string sourceId, Callback callback) {
		// The callback is stored before the purchasability check, so a refused purchase still
		// replaces the previous callback.
		m_PurchaseCallback	= callback;
		if (!ltoc.CanBePurchased) { GameLog.warn("LTO Cannot be purchased!"); return; }

		ServiceLocator.IAP.BeginPurchase(ltoc.IAP, source, sourceId, OnPurchaseResults, null, ltoc.GetEntityTemplateId());
	}

	public void OnPurchaseResults(IPurchaseResult result) {
		if (result.Successful) {
			//we will recalc LTOs in PrioritizeAndPickLTO
			CurrentOffer = null;
			// LastLTOOffered is read for stats and the per-offer counter before it is nulled
			// below. The reset of CurrentOffer and LastLTOOffered is what lets
			// PrioritizeAndPickLTO pick a new offer instead of the bought one.
			ServiceLocator.Stats.Count("lto", "purchased", GameState.Player.LastLTOOffered);
			GameState.Player.incrementCounter("lto_purchased_" + GameState.Player.LastLTOOffered);

			GameState.Player.LastLTOOffered = null;
			m_PurchaseCallback();
			PrioritizeAndPickLTO();
		}
		else if (!result.Cancelled) {
			GameLog.warn("FAILED TO PURCHASE LTO");
		}
	}


}
