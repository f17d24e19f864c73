/*
 * Popup that offers to rush an action for premium currency. Setup stores the requirements, time
 * and optional fixed cost, then either runs the callback at once when scripted UI forces the next
 * rush, or falls back to the base one-button setup. Update recomputes the cost every frame from
 * elapsed server time, with preventFree passed in the context. Confirming runs the stored delegate
 * and closes.
 */
using System.Collections.Generic;

using UnityEngine;

public class RushPopup : OneButtonPopup 
{
	public UILabel CostLabel;
    public UISprite CostIcon;
	
	protected string Building1Name;
    protected string Building2Name;
		
	protected RequirementCollection reqs;
	protected int rushTime;
	protected int forceCost;
	
	protected double startTime;

	protected bool preventFree;
	
	/// <summary>
	/// Update runs before the building names are stored, so the first cost label does not depend on
	/// them. When the next rush can be forced, the callback runs immediately and this popup is
	/// destroyed without being shown.
	/// </summary>
	public virtual void Setup(string headerText, string bodyText, string buttonText, MonoBehaviour target, string callback, int rushTime, RequirementCollection reqs, int rushCost = -1, bool preventFree = false, string building1Name = "", string building2Name = "") 
	{
		this.reqs = reqs;
		this.rushTime = rushTime;
        this.forceCost = rushCost;

		this.preventFree = preventFree;
		
		this.startTime = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
		Update();

        this.Building1Name = building1Name;
        this.Building2Name = building2Name;


        if (ServiceLocator.UIHookManager.CanForceNextRush())
        {
            eDel = new EventDelegate();
            eDel.target = target;
            eDel.methodName = callback;
            eDel.Execute();
            ServiceLocator.UIHookManager.TryForceNextRush(this.gameObject);
            ServiceLocator.UIHookManager.TryEndOnUIClose(this.gameObject, 1f);
            Destroy(this.gameObject);
        }
        else
        {
            Setup(headerText, bodyText, buttonText, target, callback, false);
        }
    }
	
	public void Update()
	{
        int cost = 9999;
		if (this.reqs != null) {
			// Elapsed time is truncated to whole seconds; for example, rushTime 60 with 10.7
			// seconds elapsed gives 50. The result is clamped at zero.
			int remainingTime = this.rushTime - (int)((ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) - this.startTime);
			if (remainingTime < 0) 
			{
				remainingTime = 0;
			}
            Dictionary<string, object> context = new Dictionary<string, object>();
                context["timeRemaining"] = remainingTime;
                context["preventFree"] = this.preventFree;
			Dictionary<string, int> costResources = this.reqs.GetConsumeAmounts("Rush", context);
			if (costResources.ContainsKey("e_resource_premium")) {
				cost = costResources["e_resource_premium"];
			}
        }
        else if (this.forceCost > -1)
        {
            cost = this.forceCost;
        }

        // A cost of zero or less hides the currency icon, shows the free text and shifts the label
        // to x = 12.
        if (cost > 0) {
		    this.CostLabel.text = JB.LocWithParams("rush_label", Hash.Create("quantity", cost.ToString()));
        } else {
            this.CostIcon.gameObject.SetActive(false);
            this.CostLabel.text = JB.Loc("rush_builders_free");
            this.CostLabel.gameObject.transform.setLocalX(12f);
        }
	}
	
    /// <summary>
    /// Confirming goes straight to OnPurchaseConfirmed.
    /// </summary>
    public override void Confirm()
    {
        OnPurchaseConfirmed();
    }

    /// <summary>
    /// Opens a second popup showing the current cost text, whose buy button calls
    /// OnPurchaseConfirmed on this popup by name.
    /// </summary>
    private void ShowConfirmPopup()
    {
        string headerText = JB.LocWithParams("rush_pop_confirm_title", Hash.Create("building", this.Building1Name));
        string bodyText = JB.LocWithParams("rush_pop_confirm_body", Hash.Create("building1", this.Building1Name, "building2", this.Building2Name));
        EventDelegate eventDelegate = new EventDelegate();
        eventDelegate.target = this;
        eventDelegate.methodName = "OnPurchaseConfirmed";
        OneButtonPopup one = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
        one.SetupBuy(headerText, bodyText, this.CostLabel.text, eventDelegate, "e_resource_premium");
    }
	
	/// <summary>
	/// Runs the stored callback only when one was set, and closes in either case.
	/// </summary>
	public virtual void OnPurchaseConfirmed()
    {
		if (eDel != null) {
			eDel.Execute();
		}
		Close();
    }
}
