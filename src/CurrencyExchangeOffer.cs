/*
 * Holds one priced exchange, an amount of a resource to obtain and an amount of another to pay,
 * and carries it out. Execute refuses when the obtained resource's template reports no conversions
 * available. Otherwise it queues a transaction, bumps a daily counter named after the obtained
 * resource, and adjusts both balances locally.
 */
using UnityEngine;

public class CurrencyExchangeOffer
{	
	public string CurrencyToBuy;
	public int CurrencyToBuyQuantity;
	public string CurrencyToBuyWith;
	public int CurrencyToBuyWithQuantity;
	
	public bool IsExchangeOnCooldown{
		get{
			GameObject resourceObject = ServiceLocator.EntityTemplates.getEntityTemplateByName(CurrencyToBuy);
			bool availableForConversion = resourceObject.GetComponent<ResourceComponent>().HasConversionsAvailable;				
			return !availableForConversion;
		}
	}
	
	public void Execute()
	{
		if(IsExchangeOnCooldown){
			GameLog.warn("Skipping exchange because currency was on cooldown");
			return;
		}

        CurrencyExchangeTransaction txn = new CurrencyExchangeTransaction(CurrencyToBuy, CurrencyToBuyQuantity, CurrencyToBuyWith);
        txn.queue();
        GameState.Player.IncDailyCounterValue(CurrencyToBuy + "_conversions", 1);
        // Balances change immediately after queuing, without waiting for the transaction's result.
        GameState.Player.GrantResource(CurrencyToBuy, CurrencyToBuyQuantity);
        GameState.Player.GrantResource(CurrencyToBuyWith, (-1*CurrencyToBuyWithQuantity));
	}
	
	public void LogDebug()
	{
		GameLog.warn("[Currency Exchange Offer] - Offering Player " + CurrencyToBuy + "x" + CurrencyToBuyQuantity + 
			" For " + CurrencyToBuyWith + "x" + CurrencyToBuyWithQuantity);
	}
		
}
