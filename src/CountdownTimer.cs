using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts down to a server-time deadline and sends a "TimerUpdate" message to listeners about once
/// a second, then an "ExpireTimer" message.
/// </summary>
public class CountdownTimer : MonoBehaviour
{
    //This will become the source of truth for all timers in the entire game.  A timer must be registered with this timer
    // in order to catch the finished call back.
    public List<GameObject> Listeners = new List<GameObject>();

    public bool timerActive;
    protected bool forcedComplete;
    /// <summary>
    /// Holds server time in milliseconds, on the same clock as projectedServerTimeInMilliseconds.
    /// </summary>
    protected double timeOfCompletion;

    private int iterIndex;

    /// <summary>
    /// Starting at -1 makes the first Update tick at once.
    /// </summary>
    public float nextUpdate = -1;

    public double TimeLeft
    {
        get
        {
            // For example, a completion at 125000 ms with server time at 120500 ms gives 4.5
            // seconds. The value goes negative once the deadline has passed.
            double timeLeft = (timeOfCompletion - ServiceLocator.time.projectedServerTimeInMilliseconds);

            //Have to do this because timeOfCompletion is in MS and that means no integer division is possible
            timeLeft /= 1000;

            return timeLeft;
        }
    }

    static string TIMER_UPDATE_MESSAGE_NAME = "TimerUpdate";
    public bool IsComplete
    {
        get
        {
            return (TimeLeft <= 0 || forcedComplete);
        }
    }

    public void StartTimer(double completionTime)
    {
        timeOfCompletion = completionTime;

        timerActive = true;

        forcedComplete = false;
        foreach (GameObject go in Listeners)
        {
            if (go == null)
            {
                continue;
            }
            // Listeners get the remaining time immediately on start, without waiting for the next
            // tick.
            go.SendMessage(TIMER_UPDATE_MESSAGE_NAME, TimeLeft, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void Update()
    {
        // Ticks on Unity's scaled time, so pausing timeScale also pauses updates, while TimeLeft
        // keeps following server time.
        if (Time.time > nextUpdate)
        {
            nextUpdate = Time.time + 1;
            timerTick();
        }
    }

    protected void timerTick()
    {
        if (!timerActive)
        {
            return;
        }

        if (TimeLeft <= 0)
        {
            finishTimer();
        }
        else
        {
            iterIndex = 0;
            // This is technically incorrect, because the occaisional callback function will call AddListener/RemoveListener on the list, after which iterIndex is bogus.
            while (iterIndex < Listeners.Count)
            {
                //This is possible if the game object that was being listened to is destroyed
                if (Listeners[iterIndex] != null)
                {
                    Listeners[iterIndex].SendMessage(TIMER_UPDATE_MESSAGE_NAME, TimeLeft, SendMessageOptions.DontRequireReceiver);
                }
                iterIndex++;
            }
        }
    }

    public void forceFinishTimer()
    {
        forcedComplete = true;
        finishTimer();
    }

    protected void finishTimer()
    {
        // Cleared before notifying, so a listener that calls StartTimer from ExpireTimer keeps the
        // new timer running.
        timerActive = false;

        // Iterates over a copy, so a listener may call AddListener or RemoveListener from
        // ExpireTimer without changing the list being iterated.
        foreach (GameObject go in new List<GameObject>(Listeners))
        {
            //Check (in the case of visitor mode) that the gameobject still exists
            if (go == null)
            {
                continue;
            }

            go.SendMessage("ExpireTimer", SendMessageOptions.DontRequireReceiver);
        }

        CancelInvoke();
    }

    public void OnDestroy()
    {
        CancelInvoke();
    }

    /// <summary>
    /// Adding the same GameObject twice makes it receive every message twice.
    /// </summary>
    public void AddListener(GameObject go, bool triggerCallbacks)
    {
        Listeners.Add(go);

        //Let people subscribe to this from the start
        if (!IsComplete && timerActive && triggerCallbacks)
        {
            go.SendMessage("TimerUpdate", TimeLeft, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void AddListener(GameObject go)
    {
        AddListener(go, true);
    }

    public void RemoveListener(GameObject go)
    {
        Listeners.Remove(go);
    }
}
