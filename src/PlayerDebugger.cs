/*
 * Copies three player counters into public int fields every frame once GameState.Player exists,
 * truncating each counter value with an int cast.
 */
using UnityEngine;

public class PlayerDebugger : MonoBehaviour
{
	public int LeaderMax;
	public int ArmyMax;
	public int RecruitsStarted;


	public void Update()
	{
		if(GameState.Player != null)
		{
				UpdateDisplay();
		}
	}

	public void UpdateDisplay()
	{
		LeaderMax = (int) GameState.Player.GetCounterValue("LeaderMax");
		ArmyMax = (int) GameState.Player.GetCounterValue("ArmyMax");
		RecruitsStarted = (int) GameState.Player.GetCounterValue("RecruitStarted");
	}

}
