/*
 * Shows one injured hero in the hospital sidebar and passes its clicks to the owning
 * HospitalPopup. Init must run first, since every other member reads the stored hero id and
 * parent. A click raises the hero's injury priority above all others and saves it through queued
 * transactions before it reports the selection. TimeLeft gives the popup the hero's remaining
 * injury seconds for pricing.
 */
using System;
using UnityEngine;

public class HospitalSidebarItem : MonoBehaviour
{
	public HeroChiclet HeroChiclet;
	public UILabel ClassName;
	public UILabel CharacterName;
	public UILabel TimeLabel;
	public GameObject InjuredOverlay;
	public GameObject SelectedOverlay;
	public UISprite AttributeSprite;
	public GameObject[] StarSprites;
	public GameObject BlueLabel;
	public GameObject RedLabel;
	public UILabel LabelText;

	protected string heroEntityId;
	protected HospitalPopup ParentPopup;
	protected bool highlighted = false;

	public void Init(string entityId, bool healing, HospitalPopup parent)
	{
		heroEntityId = entityId;
		ParentPopup = parent;
		ClassName.text = JB.Loc(GameState.Player.Heroes[heroEntityId].EntityTemplateId, "Classes");
		// setIcons later replaces ClassName with the level label, but only when the hero's
		// template has a StatisticsComponent.
		setHeroChiclet();
		setIcons();
		BlueLabel.SetActive(false);
		RedLabel.SetActive(false);
		LabelText.text = string.Empty;
		if (GameState.Player.IsHeroInjured(entityId))
		{
			RedLabel.SetActive(true);
			InjuredOverlay.SetActive(true);
			LabelText.text = JB.Loc("status_injured");
		}
	}

	public void OnClick()
	{
		OnMaxPriority();
		ParentPopup.OnSidebarItemClicked(heroEntityId, this);
	}
	
	/// <summary>
	/// Sets this hero's priority to one above the highest current value, then shifts every hero
	/// down by the old minimum so the lowest becomes 0. For example, A=2, B=3, C=5 and a click on A
	/// gives A=6, then subtracting 2 gives A=4, B=1, C=3. The values sent in each transaction are
	/// cast to int, which truncates them.
	/// </summary>
	public void OnMaxPriority()
	{
		double maxPriority = 0;
		double minPriority = Double.MaxValue;
		foreach(var kvp in GameState.Player.Heroes)
		{
			maxPriority = Math.Max(kvp.Value.Stats.InjuryPriority, maxPriority);
			minPriority = Math.Min(kvp.Value.Stats.InjuryPriority, minPriority);
		}
		
		GameState.Player.Heroes[HeroEntityId].Stats.InjuryPriority = maxPriority + 1;
		HospitalPriorityTransaction transaction = new HospitalPriorityTransaction(heroEntityId, (int)maxPriority + 1);
		transaction.queue();
		
		if (minPriority > 0)
		{
			foreach(var kvp in GameState.Player.Heroes)
			{
				GameState.Player.Heroes[kvp.Key].Stats.InjuryPriority -= minPriority;
				new HospitalPriorityTransaction(kvp.Key, (int)GameState.Player.Heroes[kvp.Key].Stats.InjuryPriority).queue();
			}
		}
		
		// The grid sorts by InjuryPriority, so repositioning moves this item to the top.
		ParentPopup.ScrollPanel.Reposition();
	}
	
	public string HeroEntityId
	{
		get {
			return heroEntityId;
		}
	}
	
	protected void setHeroChiclet()
	{
		HeroChiclet.Init(GameState.Player.Heroes[heroEntityId], true, false, true);
	}
	
	/// <summary>
	/// Returns 0 when the hero's template has no StatisticsComponent; otherwise returns the stored
	/// injury duration in seconds.
	/// </summary>
	public double TimeLeft
	{
		get {
			EntityPersistentData heroData = GameState.Player.Heroes[heroEntityId];
			var heroET = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
			StatisticsComponent heroStatisticsComponent = heroET.GetComponent<StatisticsComponent>();
			if (heroStatisticsComponent == null) return 0;

			return heroData.Stats.InjuryDuration;
		}
	}
	
	protected void setIcons()
	{
		EntityPersistentData heroData = GameState.Player.Heroes[heroEntityId];
		var heroET = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
		StatisticsComponent heroStatisticsComponent = heroET.GetComponent<StatisticsComponent>();
		if (heroStatisticsComponent == null) return;

		CharacterName.text = heroData.GetNameLabel();
		ClassName.text = heroData.GetLevelLabel();
		
		TimeLabel.text = Util.FormatTime(heroData.Stats.InjuryDuration);
        AttributeSprite.spriteName = "IconAttribute" + heroStatisticsComponent.PrimaryAttribute+ "@sprite";
		
		for (int i = 0; i < heroData.Stats.InjuryTime; i++)
		{
			StarSprites[i].SetActive(true);
		}
	}
	
	
	public void OnRush()
	{
		ParentPopup.OnRushHero(heroEntityId);
	}
}
