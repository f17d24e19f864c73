/*
 * Shows a live premium rush cost for a countdown that starts when Init is called, recomputing it
 * every frame from projected server time. Once the cost is zero or less, OnFreeCallback fires one
 * time. The cost comes from the "Rush" consume amounts of the requirements, or from a fixed cost
 * when no requirements are given.
 */
using System.Collections.Generic;

using UnityEngine;

public class RushDisplay : MonoBehaviour 
{
	public UILabel Text;
	public GameObject Icon;
	
	/// <summary>
	/// Cleared before it is invoked, so it runs at most once per assignment even though Update
	/// keeps running.
	/// </summary>
	public TimeoutHandler OnFreeCallback;
	public bool IsRunning;
	
	protected RequirementCollection reqs;
	protected double duration;
	protected double startTime;

    protected int forceCost;
	
	/// <summary>
	/// The start time is taken in seconds from projected server time, and Update runs at once so
	/// the label shows a cost straight away.
	/// </summary>
	public void Init(double duration, RequirementCollection reqs, int forceCost = -1)
	{
		this.duration = duration;
		this.reqs = reqs;
        this.forceCost = forceCost;
		
		this.startTime = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
		IsRunning = true;
		Update();
	}
	
	void Update()
	{
		if (IsRunning)
		{
			int cost = GetRushCost();
			if (cost > 0) {
                Text.text = cost.ToString("N0");
			} else if (OnFreeCallback != null) {
				TimeoutHandler handler = OnFreeCallback;
				OnFreeCallback = null;
				handler();
			}
		}
	}
	
	/// <summary>
	/// Returns 9999 when there is neither a requirement set nor a forced cost, or when the "Rush"
	/// amounts have no premium entry. Remaining time is rounded up to whole seconds, so 12.3
	/// seconds is passed as 13.
	/// </summary>
	public int GetRushCost() {
		int cost = 9999;
		if (this.reqs != null) {
			double remainingTime = GetTimeRemaining();
			Dictionary<string, object> context = new Dictionary<string, object>();
				context["timeRemaining"] = (int)System.Math.Ceiling(remainingTime);
			Dictionary<string, int> costResources = this.reqs.GetConsumeAmounts("Rush", context);
			if (costResources.ContainsKey("e_resource_premium")) {
				cost = costResources["e_resource_premium"];
			}
		} else if (this.forceCost > -1)
        {
            cost = this.forceCost;
        }
		return cost;
	}
	
	/// <summary>
	/// Elapsed server seconds are taken from duration, and the result never goes below zero.
	/// </summary>
	public double GetTimeRemaining()
	{
		double elapsedTime = (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) - this.startTime;
		double time = this.duration - elapsedTime;
		if (time < 0) 
		{
			time = 0;
		}
		return time;
	}	
}
