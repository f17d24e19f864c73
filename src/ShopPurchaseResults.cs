/*
 * Plain data holder for a shop purchase outcome, implementing both result interfaces with settable
 * status, message, item and hero properties.
 */
using System;
using System.Collections.Generic;

public class ShopPurchaseResults : IPurchaseResult, IPurchaseHeroesResult
{
	public String EntityId {get; set;}
	public bool Successful {get; set;}
	public bool Cancelled {get; set;}
	public String Message {get; set;}
	public Dictionary<string,int> Items {get; set;}
	public List<Dictionary<string,int>> ItemsRaw {get; set;}
	public Dictionary<string,EntityPersistentData> Heroes {get; set;}
}
