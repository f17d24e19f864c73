/*
 * Holds the player on screen while their town is locked by a PvP attack, showing the attacker's
 * name and a countdown to the lock's end. Setup plays an alarm clip, fills the labels, counts a
 * stat and reports the popup ready. OnOpen schedules a status poll five seconds later. Each poll
 * result either schedules another poll or restarts the main game, and Update refreshes the
 * countdown every frame.
 */
using UnityEngine;
using System;


public class UnderAttackPopup : PopupBehavior {
    public UILabel TitleLabel;
    public UILabel BodyLabel;
    public UILabel TimerLabel;
    public UILabel TimerLabelLabel;
    public void Setup() {
        ServiceLocator.SoundManager.PlayClip("GM_combat_fire_started_01");

        // Remaining seconds are the lock timestamp minus server milliseconds over 1000; for
        // example, a lock at 1000 with server time 995500 ms gives 5. At zero or below, the label
        // keeps its last text.
        int remainingTime = ServiceLocator.PvpManager.PvpLockTimestamp - (int)(ServiceLocator.time.projectedServerTimeInMilliseconds/1000.0);
        if (remainingTime > 0) {
            TimerLabel.text = Util.FormatTime(remainingTime);
        }
        TitleLabel.text = JB.Loc("under_attack_title");
        BodyLabel.text = JB.LocWithParams("under_attack_body", Hash.Create(new object[] {"screenName", ServiceLocator.PvpManager.PvpLockName})).ApplyMacros();
        TimerLabelLabel.text = JB.Loc("under_attack_wait_label");
        ServiceLocator.Stats.Count("pvp", "under_attack", GameState.Player.GuildhallLevel.ToString());
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public override void OnOpen() {
        base.OnOpen();
        this.SetTimeout(5f, BeginPoll);
    }

    /// <summary>
    /// Overridden with an empty body, so interceptor clicks do nothing here.
    /// </summary>
    public override void OnInterceptorClick() {
    }


    public void BeginPoll() {
        PollPvpStatusTransaction transaction = new PollPvpStatusTransaction(this);
        transaction.queue();
    }

    public void HandlePollResults(bool stillLocked) {
        GameLog.warn("PVP poll returned, we are still locked?:" + stillLocked);
        if (stillLocked) {
            // poll in 5
            this.SetTimeout(5f, BeginPoll);
        } else {
            ServiceLocator.MainGame.Restart();
        }
    }

    public void Update() {
        int remainingTime = ServiceLocator.PvpManager.PvpLockTimestamp - (int)(ServiceLocator.time.projectedServerTimeInMilliseconds/1000.0);
        if (remainingTime > 0) {
            TimerLabel.text = Util.FormatTime(remainingTime);
        }
    }
}
