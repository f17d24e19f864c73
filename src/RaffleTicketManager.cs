/*
 * Awards raffle tickets for a given state, adds them to the player's raffleTickets counter, queues
 * a RaffleReportTransaction and tells the player with a popup. While a PvpMapScene is active, the
 * notice is held in RaffleQueue instead, and PumpRaffleQueue must be called later to show the held
 * notices.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class RaffleTicketManager {
	/// <summary>
	/// Pending (state, ticketCount) notices held back while a PvpMapScene is active; only
	/// PumpRaffleQueue empties it.
	/// </summary>
	public List<KeyValuePair<string, int>> RaffleQueue = new List<KeyValuePair<string, int>>();
	public RaffleTicketManager() {
	}

	/// <summary>
	/// Shows each held notice in list order, then replaces the list; returns true when at least one
	/// notice was held, even if the display flags suppressed the popups.
	/// </summary>
	public bool PumpRaffleQueue() {
		var count = 0;
		foreach(var kv in RaffleQueue) {
			TellUserAboutRaffleState(kv.Key, kv.Value);
			count++;
		}
		RaffleQueue = new List<KeyValuePair<string, int>>();
		return count > 0;
	}

	public void TellUserAboutRaffleState(string state, int ticketCount) {
		if (!GameConstants.DISPLAY_RAFFLE) return;
		if (!GameState.Player.HasCompletedFTUE) return;
		var popup = ServiceLocator.UIManager.QueuePopup<OneButtonPopup>("DefaultPopup");
		// The total is read when the popup is shown, so a deferred notice shows the counter at
		// that moment, not its value when the tickets were earned.
		var total = (int)GameState.Player.GetCounterValue("raffleTickets");
		var ticketString = "a Ticket";
		// A ticketCount of 1, zero or a negative value all read "a Ticket"; 3 reads "3 Tickets".
		if (ticketCount > 1) {
			ticketString = ticketCount + " Tickets";
		}
		popup.Setup("Raffle Ticket!", "You Got " + ticketString + " for:\n" + "[FFCC33]" + state + "\n[FFFFFF]" + "Total: " + total.ToString("N0"));
		ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");
	}

	public void RecordRaffleTicket(string state, int ticketCount = 1) {
		if (!GameConstants.ENABLE_RAFFLE) {
			return;
		}
		if (Util.DoOnce("raffle_" + state)) {
			GameState.Player.incrementCounter("raffleTickets", ticketCount);

			//Record a report
			var transaction = new RaffleReportTransaction(state, ticketCount);
			transaction.queue();

			//If on PVP map, hold the notice in the queue
			var scene = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
			if(scene != null) {
				RaffleQueue.Add(new KeyValuePair<string, int>(state, ticketCount));
			} else {
				TellUserAboutRaffleState(state, ticketCount);
			}
		}
	}
}
