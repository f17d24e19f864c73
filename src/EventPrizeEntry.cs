/*
 * Fills one prize row for a rank band. Setup turns explicit ranks or percentages into a header and
 * a rank range, and shows YouBanner when the player's scored rank falls inside that range. It then
 * puts the loot table's potential rewards into the fixed slots. Heroes get a chiclet and a
 * composed name; other rewards get a localised label with a quantity and an icon that loads later
 * and is scaled to fit. The slot arrays are indexed together, so each needs at least as many
 * entries as ItemContainers.
 */
using UnityEngine;

public class EventPrizeEntry : MonoBehaviour {

	// ----------------------------------------------------
	// This data is done in the editor
	// ----------------------------------------------------
	public UILabel HeaderLabel;
	public GameObject[] ItemContainers;
	public GameObject[] IconContainers;
	public UILabel[] ItemLabels;
	public HeroChiclet[] ItemChiclets;
	public GameObject YouBanner;

	// Item size
	private float itemWidth = 100.0f;
	/// <summary>
	/// Together with itemWidth, this sets the 100 by 100 box that unframed icons are scaled to fit.
	/// </summary>
	private float itemHeight = 100.0f;

	/// <summary>
	/// A startIndex or endIndex of -1 means the matching percent is used, and EventPopulations must
	/// then hold the score key.
	/// </summary>
	public void Setup(string eventEtId, string lootTableEtID, int startIndex, int endIndex, int startPercent, int endPercent) {
		GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEtId);
		EventComponent eventComp = eventEntityTemplate.GetComponent<EventComponent>();

		// Get player's current rank
		string playScoresKey = ServiceLocator.EventManager.GetEventPlayerKey(eventEtId);
		if(eventComp.IsGuildEvent) playScoresKey = ServiceLocator.EventManager.GetEventGuildKey(eventEtId);
		
		int playerRank = ServiceLocator.EventManager.GetPlayerRankInEvent(playScoresKey) + 1;
		long playerScore = ServiceLocator.EventManager.GetPlayerScoreInEvent(playScoresKey);

		// Get number representation
		int trueStartIndex = 0;
		int trueEndIndex = 0;
		if(startIndex == -1) {
			HeaderLabel.text = startPercent.ToString("N0") + "%";
			// Maps a start percent to the first rank after (startPercent - 1)% of the population.
			// With 200 entrants and 11%, the result is 1 + 20 = 21. Convert.ToInt32 rounds to the
			// nearest integer, with ties going to the even value.
			trueStartIndex = 1 + System.Convert.ToInt32(( (startPercent - 1) / 100.0f) * ServiceLocator.EventManager.EventPopulations[playScoresKey]);
		}
		else {
			HeaderLabel.text = startIndex.ToString("N0");
			trueStartIndex = startIndex;
		}

		if(endIndex == -1) {
			if(startPercent != endPercent) HeaderLabel.text = HeaderLabel.text + " - " + endPercent.ToString("N0") + "%";
			// With the same 200 entrants, an end of 20% gives rank 40, so the band is 21 to 40
			// with the header "11% - 20%".
			trueEndIndex = System.Convert.ToInt32((endPercent / 100.0f) * ServiceLocator.EventManager.EventPopulations[playScoresKey]);
		}
		else {
			if(startIndex != endIndex) HeaderLabel.text = HeaderLabel.text + " - " + endIndex.ToString("N0");
			trueEndIndex = endIndex;
		}

		// A player with no score never gets the banner, even if their rank falls in the band.
		if(playerScore > 0 && playerRank >= trueStartIndex && playerRank <= trueEndIndex) {
			YouBanner.SetActive(true);
		}

		int renderOffset = 0;
		// All slots are hidden first, so slots past the number of rewards stay hidden.
		for(int i=0;i<ItemContainers.Length;i++) {
			ItemContainers[i].SetActive(false);
			IconContainers[i].SetActive(false);
			ItemChiclets[i].gameObject.SetActive(false);
		}
		
		GameObject lootTable = ServiceLocator.EntityTemplates.getEntityTemplateByName(lootTableEtID);
		System.Collections.Generic.List<RollReward> rewards = lootTable.GetComponent<RollComponent>().PotentalRewards;
		foreach(RollReward reward in rewards) {
			GameObject item = null;
			string displayLoc = string.Empty;
			
			// When a reward has a Table name, it wins over Key for both the template lookup and
			// the label key.
			if(!string.IsNullOrEmpty(reward.Table)) {
				item = ServiceLocator.EntityTemplates.getEntityTemplateByName(reward.Table);
				displayLoc = reward.Table;
			} else {
				item = ServiceLocator.EntityTemplates.getEntityTemplateByName(reward.Key);
				displayLoc = reward.Key;
			}

			ItemContainers[renderOffset].SetActive(true);
			if(GameObjectExtensions.HasComponent<StatisticsComponent>(item)) {
				string heroName = JB.Loc(displayLoc, "Classes");
				// Promote and Evolve above 1 each wrap the name. When both apply, the evolve text
				// wraps the promote text.
				if(reward.Promote > 1) {
					heroName = JB.LocWithParams("hero_promote_reward_display", Hash.Create("hero", heroName, "promote", JB.Loc("promote_level_" + reward.Promote.ToString())));
				}
				if(reward.Evolve > 1) {
					heroName = JB.LocWithParams("hero_evolve_reward_display", Hash.Create("hero", heroName, "star", reward.Evolve.ToString()));
				}
				ItemLabels[renderOffset].text = heroName;
				ItemChiclets[renderOffset].gameObject.SetActive(true);

				ItemChiclets[renderOffset].InitWithTemplate(displayLoc, false, false, true);
				ItemChiclets[renderOffset].SetEvolveStars(reward.Evolve);
				ItemChiclets[renderOffset].SetBorder(reward.Promote);
			} else {
				string iconPath = string.Empty;
				bool isFramed = false;
				
				AssetComponent assetComp = item.GetComponent<AssetComponent>();
				
				// Item rewards use the framed icon and Resources use the plain one. Otherwise only
				// the icon is chosen, and the label text is not set here.
				if(JB.HasKey(displayLoc, "Items")) {
					ItemLabels[renderOffset].text = JB.Loc(displayLoc, "Items");
					iconPath = assetComp.FramedIcon;
					isFramed = true;
				} else if(JB.HasKey(displayLoc, "Resources")) {
					ItemLabels[renderOffset].text = JB.Loc(displayLoc, "Resources");
					iconPath = assetComp.Icon;
				} else {
					iconPath = assetComp.Icon;
				}
				
				// Appends " <" and the quantity, e.g. " <1,500". This is skipped only when the
				// quantity is 1 or less and the type is "LootTableGrant".
				if(reward.Quantity > 1 || reward.Type != "LootTableGrant") {
					ItemLabels[renderOffset].text = ItemLabels[renderOffset].text + " <" + reward.Quantity.ToString("N0");
				}
					
				// Copy the index so the callback captures this iteration's value
				int scopeHack = renderOffset;
				IconContainers[scopeHack].SetActive(true);
				ServiceLocator.ResourceCache.Create(iconPath, IconContainers[scopeHack], delegate(GameObject go) {
					IconContainers[scopeHack].AddChild(go);
					go.GetComponent<UIWidget>().depth = 5;
					go.transform.localPosition = Vector3.zero;
					
					if(isFramed) {
						// Framed icons hide the container's own sprite and keep their own scale.
						IconContainers[scopeHack].GetComponent<UISprite>().enabled = false;
						go.transform.localScale = Vector3.one;
					} else {
						// Uses the smaller of the width and height ratios, so the icon fits the
						// box and keeps its shape. A 200 by 50 icon gets min(0.5, 2) = 0.5.
						float scaleMultiplier = this.itemWidth / go.GetComponent<UIWidget>().width;
						if((this.itemHeight / go.GetComponent<UIWidget>().height) < scaleMultiplier) {
							scaleMultiplier = (this.itemHeight / go.GetComponent<UIWidget>().height);
						}
						
						go.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier, 1);	
					}
				}, false);
			}
			
			renderOffset++;
			// Stops once every slot is filled; any further rewards are not shown.
			if(renderOffset >= ItemContainers.Length) break;
		}
	}
}
