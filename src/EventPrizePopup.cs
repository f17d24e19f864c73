/*
 * Builds the prize list. Each of the event's rewards gets a PrizeItem prefab, set up with its loot
 * table and its rank or percent bounds and named after its Start value. The grid is then laid out
 * once and the popup is reported ready.
 */
using UnityEngine;

public class EventPrizePopup : PopupBehavior {
	
	public UIGrid PrizeGrid;
	
	public void Init(string eventEntityTemplateId) {
		GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEntityTemplateId);
		EventComponent eventComp = eventEntityTemplate.GetComponent<EventComponent>();
		
		foreach(EventReward reward in eventComp.Rewards) {
			GameObject prizeObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("PrizeItem");
			EventPrizeEntry prize = prizeObj.GetComponent<EventPrizeEntry>();
			prize.Setup(eventEntityTemplateId, reward.LootTable, reward.Start, reward.End, reward.StartPercent, reward.EndPercent);
			
			prizeObj.name = reward.Start.ToString();
			
			PrizeGrid.gameObject.AddChild(prizeObj);
			prizeObj.transform.localScale = Vector3.one;
		}
		
		PrizeGrid.Reposition();
		
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
