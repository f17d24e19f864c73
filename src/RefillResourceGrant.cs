/*
 * Grants floor(max × RefillAmount) of the resource and reports it to stats; a max of 250 at 0.5
 * gives 125.
 */
using System;

public class RefillResourceGrant
{
	public RefillResourceGrant()
	{
	}
	
	public static void Grant( Grant grant )
	{
		double maxValue = GameState.Player.GetMaxValue( grant.EntityTemplateId );
		double amount = Math.Floor( maxValue * grant.RefillAmount );
		
		ServiceLocator.Stats.CurrencyGiven( grant.EntityTemplateId, ( int )amount );
		
		GameState.Player.GrantResource( grant.EntityTemplateId, amount );
	}
}
