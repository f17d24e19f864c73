/*
 * Asks PvpService to charge for finding the next opponent, given a count and power.
 */
using UnityEngine;

public class FindNextOpponentChargeTransaction : BaseTransaction {

	public FindNextOpponentChargeTransaction(int count, int power) {
		Service = "PvpService";
		Method = "ChargeForFindNext";
		Args["count"] = count;
		Args["power"] = power;
		FlushImmediately = true;
	}
}
