/*
 * A purchasable market entry whose costs and requirements come from RequirementCollection data.
 * Prices scale with purchases: each cost is its base Value plus Increment times the player's
 * '<name>_purchased' counter, where name is the GameObject name without '(Clone)'. So Value 100,
 * Increment 10 and 3 purchases cost 130. CostsMet, PremiumCurrencyRequired and
 * GetMarketPurchaseValue read that scaled cost, and DoCosts pays it and advances the counter,
 * while UnmetCosts uses the unscaled requirements.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class MarketComponent : BaseComponent
{
    #region Properties

    public RequirementCollection           Requirements;
    public RequirementCollection           Costs;
    public RequirementCollection           DiscountRequirements;
    public List<Grant>          DiscountGrants;

    public string           MarketFrame;
    public string           ParticleColor;
    public string           RuneName;

    private RequirementCollection m_RefillCosts;

    #endregion

    #region Public functions
    /// <summary>
    /// Requirements, Costs and DiscountRequirements are created even when their key is missing, so
    /// they are non-null after this runs.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        Requirements = new RequirementCollection();
        if (componentData.ContainsKey("Requirements"))          { Requirements.Initialize((componentData["Requirements"]) as Dictionary<string, object>); }

        Costs = new RequirementCollection();
        if (componentData.ContainsKey("Costs"))                 { Costs.Initialize((componentData["Costs"]) as Dictionary<string, object>); }

        if (componentData.ContainsKey("MarketFrame")) { MarketFrame = (componentData["MarketFrame"]) as string; }

        if (componentData.ContainsKey("ParticleColor")) { ParticleColor = (componentData["ParticleColor"]) as string; }
        if (componentData.ContainsKey("RuneName")) { RuneName = (componentData["RuneName"]) as string; }

        DiscountRequirements = new RequirementCollection();
        if (componentData.ContainsKey ("DiscountRequirements")) { DiscountRequirements.Initialize ((componentData ["DiscountRequirements"]) as Dictionary<string, object>); }
    }

    public bool CostsMet
    {
        get
        {
            // The base check runs first. The loop then rechecks each resource cost that has an
            // Increment against its scaled value. An operator outside the five listed leaves the
            // result false.
            bool haveCost = ComputedCosts.Check("Purchase").Success;

			foreach (Requirement r in ComputedCosts.GetRequirementSetByName("Purchase").Requirements)
			{	
				if (r is ResourceRequirement && r.Increment!=0)
				{
					bool hackResult = false;

					double resourceValue = GameState.Player.GetResourceValue(r.CounterName);

		            double marketIncrement = r.Increment;
		            double increment = marketIncrement * GameState.Player.GetCounterValue(this.name.Replace("(Clone)",string.Empty) + "_purchased");

					switch (r.CheckType)
					{
					case ">":
						hackResult = (resourceValue > r.Value + increment);
						break;
					case "<":
						hackResult = (resourceValue < r.Value + increment);
						break;
					case "==":
						hackResult = (resourceValue == r.Value + increment);
						break;
					case ">=":
						hackResult = (resourceValue >= r.Value + increment);
						break;
					case "<=":	
						hackResult = (resourceValue <= r.Value + increment);
						break;
					}

					haveCost = haveCost && hackResult;
				}
			}
			return (haveCost);
        }
    }

    /// <summary>
    /// IsRefill is false here, so this yields Costs; RefillCosts would be null.
    /// </summary>
    public RequirementCollection ComputedCosts
    {
        get 
        {
            if(IsRefill)
            {
                return(RefillCosts);
            }
            else
            {
                return(Costs);
            }               
        }
    }

    public bool RequiresPremiumCurrency
    {
        get { return PremiumCurrencyRequired > 0; }
    }

    /// <summary>
    /// Uses the last requirement on e_resource_premium, truncating base and increment to int
    /// separately, so 25.5 and 2.5 give 27 rather than 28. Zero when there is none.
    /// </summary>
    public int PremiumCurrencyRequired
    {
        get
        {
            int cost = 0;

            RequirementCollection computedCost = this.ComputedCosts;
            RequirementSet costSet = computedCost.GetRequirementSetByName("Purchase");

            foreach (Requirement r in costSet.Requirements)
            {
                if (r.CounterName == "e_resource_premium")
                {
                    double marketIncrement = r.Increment;
                    double increment = marketIncrement * GameState.Player.GetCounterValue(this.name.Replace("(Clone)",string.Empty) + "_purchased");
                    cost = (int)r.Value + (int)increment;
                }
            }

            return cost;
        }
    }

    public RequirementCollection RefillCosts
    {
        get 
        { 
            return(null);
        }
    }

    public bool IsRefill
    {
        get { return(false); }
    }

    /// <summary>
    /// Prefers the Visible set, falling back to Purchase when Visible is missing or empty. The last
    /// CounterRequirement whose counter contains 'research' wins, with its last underscore segment
    /// dropped, so 'research_armor_2' gives 'research_armor'. Returns null when nothing matches.
    /// </summary>
    public string DeduceResearchRequiredIfAny()
    {
        string resName = null;
        if (Requirements != null)
        {
            RequirementSet set = Requirements.GetRequirementSetByName("Visible");
            if (set == null || set.Requirements.Length == 0)
            {
                set = Requirements.GetRequirementSetByName("Purchase");
            }

            if (set != null && set.Requirements.Length > 0)
            {
                for (int i = 0; i < set.Requirements.Length; i++)
                {
                    Requirement r = set.Requirements[i];
                    if (r.Type == "CounterRequirement" && r.CounterName.Contains("research"))
                    {
                        string[] resArray = r.CounterName.Split('_');
                        string resJustName = string.Empty;
                        for(int a=0;a<resArray.Length-1; a++)
                        {
                            if (resJustName != string.Empty)
                            {
                                resJustName += "_";
                            }
                            resJustName += resArray[a];
                        }

                        resName = resJustName;
                    }
                }
            }
        }
        return(resName);
    }

    /// <summary>
    /// Uses the unscaled Check and Delta, so Increment is not applied; several requirements on one
    /// counter keep the last delta.
    /// </summary>
    public Dictionary<string, double> UnmetCosts
    {
        get
        {
            Dictionary<string, double> counters = new Dictionary<string, double>();

            RequirementSet set = this.ComputedCosts.GetRequirementSetByName("Purchase");
            for (int i=0; i < set.Requirements.Length; i++)
            {
                Requirement r = set.Requirements[i];
                if (!r.Check(null))
                {
                    counters[r.CounterName] = r.Delta(null);
                }
            }

            return(counters);
        }
    }

    /// <summary>
    /// Each requirement is checked and paid on its own, so a shortfall on one sets the result false
    /// while earlier ones in the same call stay paid. Guild purchases take from the guild at base
    /// cost and do not advance the player's counter. Player purchases advance it once per paid
    /// requirement. A currency with relevant initial pricing also bumps
    /// '&lt;currency&gt;_purchased_discount', and Stats receives the cost truncated to int.
    /// </summary>
    public bool DoCosts(bool isGuild = false)
    {
        bool success = true;

        RequirementSet costSet = this.ComputedCosts.GetRequirementSetByName("Purchase");
        for (int i = 0; i < costSet.Requirements.Length; i++)
        {
            string currencyName = costSet.Requirements[i].CounterName;

            double marketCost = costSet.Requirements[i].Value;
            double marketIncrement = costSet.Requirements[i].Increment;
            if (!isGuild)
                marketCost += marketIncrement * GameState.Player.GetCounterValue(this.name.Replace("(Clone)",string.Empty) + "_purchased");

            double currency = isGuild ? GameState.Player.Guild.GetResourceValue(currencyName, true) : GameState.Player.GetResourceValue(currencyName, true);

            if (currency >= marketCost)
            {
                if (isGuild)
                {
                    GameState.Player.Guild.GrantResource(currencyName, -1 * marketCost);
                }
                else
                {
                    GameState.Player.GrantResource(currencyName, -1 * marketCost);
                    GameState.Player.incrementCounter(this.name.Replace("(Clone)",string.Empty) + "_purchased");
                }

                GameObject tempResource = ServiceLocator.EntityTemplates.getEntityTemplateByName(currencyName, false);
                ResourceComponent resource = tempResource.GetComponent<ResourceComponent>();
                if (resource != null && resource.hasRelevantInitialPricing)
                {
                	GameState.Player.incrementCounter(currencyName + "_purchased_discount");
                }

                ServiceLocator.Stats.Purchase(GameObjectExtensions.GetEntityTemplateId(this.gameObject), currencyName, (int) marketCost, 1, "market");
            }
            else
            {
                success = false;
            }
        }

        return (success);
    }

    /// <summary>
    /// This and VisibleRequirementsMet both count as met when their set has no requirements.
    /// </summary>
    public bool RequirementsMet
    {
        get
        {
            bool requirementsMet = !(this.Requirements.HasRequirements("Purchase")) || (this.Requirements.Check("Purchase").Success);
            return(requirementsMet);
        }
    }

    public bool VisibleRequirementsMet
    {
        get
        {
            return(!this.Requirements.HasRequirements("Visible") || this.Requirements.Check("Visible").Success);
        }
    }

    /// <summary>
    /// Returns the Delta of the first TimestampRequirement in the Visible set, truncated to long,
    /// or -1 when there is none.
    /// </summary>
    public long VisibilityTimerSeconds()
    {
        if (this.Requirements.HasRequirements("Visible"))
        {
            Requirement[] visibleRequirements = this.Requirements.GetRequirementSetByName("Visible").Requirements;
            foreach (Requirement req in visibleRequirements)
            {
                if (req.Type == "TimestampRequirement")
                {
                    return((long)req.Delta(null));
                }
            }
        }
        return(-1);
    }

    public bool CanPurchase
    {
        get
        {
            return (this.CostsMet && this.RequirementsMet);
        }
    }

    /// <summary>
    /// Reads only the first Purchase cost, from Costs rather than ComputedCosts, and scales it by
    /// the purchase counter.
    /// </summary>
    public double GetMarketPurchaseValue()
	{
		Requirement purchaseIncrement = this.Costs.GetRequirementSetByName ("Purchase").Requirements [0];
		double incrementCost = purchaseIncrement.Value + purchaseIncrement.Increment * GameState.Player.GetCounterValue (this.name.Replace("(Clone)",string.Empty) + "_purchased");
		return incrementCost;
	}
	
	#endregion
}
