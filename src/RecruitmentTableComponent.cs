/*
 * Holds a table of recruitable heroes, each with a value, and picks candidates from the labels of
 * two recruiting heroes. A table hero qualifies when every one of its template labels appears
 * among the two heroes' combined labels. The two methods then narrow the qualifying heroes in
 * different ways.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class RecruitmentTableItem
{
	public string HeroName;
	public int Value;
}

public class RecruitmentTableComponent : BaseComponent {

	public List<RecruitmentTableItem> RecruitData;
	
	public RecruitmentTableComponent() : base() {
	}
	
	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData) {

		if (componentData.ContainsKey("RecruitData"))
		{
			Dictionary<string, object> recruitData = componentData["RecruitData"] as Dictionary<string, object>;
			RecruitData = new List<RecruitmentTableItem>();
			foreach (KeyValuePair<string, object> kvp in recruitData)
			{
				RecruitmentTableItem newItem = new RecruitmentTableItem();
				newItem.HeroName = kvp.Key;
				newItem.Value = System.Convert.ToInt32(kvp.Value);
				RecruitData.Add(newItem);
			}
		}
		base.InitializeComponent(entityName, componentData);
	}

	public List<string> GetHeroCombinations(StatisticsComponent sc1, StatisticsComponent sc2)
	{

		List<string> ret = new List<string>();
		
		Dictionary<string, RecruitmentTableItem> uniqueList = new Dictionary<string, RecruitmentTableItem>();
		
		//Gathers the labels of both heroes without duplicates
		List<string> df = new List<string>();
		foreach (string s in sc1.Labels) df.Add(s);
		foreach (string s in sc2.Labels) if (!df.Contains(s)) df.Add(s);
		
		foreach (RecruitmentTableItem item in RecruitData)
		{
			var heroStatsTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.HeroName);
			// Table entries whose template is missing or has no StatisticsComponent are skipped.
			if (heroStatsTemplate != null && heroStatsTemplate.GetComponent<StatisticsComponent>())
			{
				var statsComp = heroStatsTemplate.GetComponent<StatisticsComponent>();
				bool comboItemHasAllHeroLabels = true;
				foreach (string s in statsComp.Labels)
				{
					if (!df.Contains(s))
					{
						comboItemHasAllHeroLabels = false;
						break;
					}
				}
				
				if (comboItemHasAllHeroLabels)
				{
					// Keeps one hero per Class, the one with the higher Value. If hero A with
					// value 3 was kept for a class and hero B with value 5 qualifies for it, A is
					// dropped and B is added. On a tie or a lower value, the earlier hero stays.
					if (uniqueList.ContainsKey(statsComp.Class))
					{
						if (uniqueList[statsComp.Class].Value < item.Value)
						{
							ret.Remove(uniqueList[statsComp.Class].HeroName);
						}
						else
						{
							continue;
						}
					}
					uniqueList[statsComp.Class] = item;
					ret.Add(item.HeroName);
				}
			}
		}
		
		return ret;
	}
	
	public List<string> GetChaseCombinations(StatisticsComponent sc1, StatisticsComponent sc2)
	{
		List<string> ret = new List<string>();
		
		int maxlabels = 0;
		//Gathers the labels of both heroes without duplicates
		List<string> df = new List<string>();
		foreach (string s in sc1.Labels) df.Add(s);
		foreach (string s in sc2.Labels) if (!df.Contains(s)) df.Add(s);
		
		foreach (RecruitmentTableItem item in RecruitData)
		{
			var heroStatsTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.HeroName);
			if (heroStatsTemplate != null && heroStatsTemplate.GetComponent<StatisticsComponent>())
			{
				var statsComp = heroStatsTemplate.GetComponent<StatisticsComponent>();
				bool comboItemHasAllHeroLabels = true;
				foreach (string s in statsComp.Labels)
				{
					if (!df.Contains(s))
					{
						comboItemHasAllHeroLabels = false;
						break;
					}
				}
				
				if (comboItemHasAllHeroLabels)
				{
					// A qualifying hero with more labels restarts the list, so only heroes with
					// the largest label count remain: label counts of 1, 2 and 2 end with the two
					// 2-label heroes.
					if (statsComp.Labels.Count > maxlabels)
					{
						maxlabels = statsComp.Labels.Count;
						ret = new List<string>();
					}
					
					if (statsComp.Labels.Count == maxlabels && !ret.Contains(item.HeroName))
					{
						ret.Add(item.HeroName);
					}
				}
			}
		}
		
		return ret;
	}
}
