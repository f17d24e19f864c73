/// <summary>
/// Reports a PvP result: the method is FinishFakeCombat while the used_fake_pvp counter is below 1,
/// and onComplete raises it from 0 to 1, so later reports use FinishCombat. Round timing data goes
/// out when a current round exists, otherwise cowardly is set to true.
/// </summary>
public class FinishCombatTransaction : BaseTransaction {
 
	public FinishCombatTransaction(bool victory, int delta) {
		Service = "PvpService";
		if (GameState.Player.GetCounterValue("used_fake_pvp") >= 1)
			Method = "FinishCombat";
		else
			Method = "FinishFakeCombat";
		Args["victory"] = victory;
		Args["delta"] = delta;
		if (ServiceLocator.CombatManager.CurrentRound != null ) {
			Args["abilityTimes"] = ServiceLocator.CombatManager.round.GetAbilityTimes();
			Args["forfeitTime"] = ServiceLocator.CombatManager.round.GetForfeitTime();
			Args["targetingTimes"] = ServiceLocator.CombatManager.round.GetTargetingTimes();
		} else {
			Args["cowardly"] = true;
		}
		FlushImmediately = true;
	}
	
	public override void onComplete() {
		if (GameState.Player.GetCounterValue("used_fake_pvp") == 0) {
			GameState.Player.incrementCounter("used_fake_pvp");
		}
		base.onComplete();
	}
}
