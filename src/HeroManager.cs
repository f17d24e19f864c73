using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Answers questions about the player's heroes from the player's state: where a hero is busy
/// (the quest, recruitment portal or hospital holding it), how many heroes there are of a kind,
/// the banner a hero's chiclet shows, and selling a hero.
/// </summary>
public class HeroManager
{
	public HeroManager()
	{
	}

	/// <summary>
	/// The player's hero (or transient hero) with this entity id; null when there is none.
	/// </summary>
	public EntityPersistentData GetHeroData(string heroEntityId)
	{
		if (GameState.Player == null || string.IsNullOrEmpty(heroEntityId))
		{
			return null;
		}

		EntityPersistentData hero;
		if (GameState.Player.Heroes.TryGetValue(heroEntityId, out hero))
		{
			return hero;
		}
		if (GameState.Player.TransientHeroes != null && GameState.Player.TransientHeroes.TryGetValue(heroEntityId, out hero))
		{
			return hero;
		}
		return null;
	}

	/// <summary>
	/// The quest the hero is on; null when it is on none.
	/// </summary>
	public EntityPersistentData GetHeroQuestData(string heroEntityId)
	{
		if (GameState.Player == null || string.IsNullOrEmpty(heroEntityId))
		{
			return null;
		}

		return GameState.Player.GetHeroQuest(heroEntityId);
	}

	/// <summary>
	/// The recruitment portal the hero is recruiting at; null when it is at none.
	/// </summary>
	public EntityPersistentData GetHeroRecruitmentData(string heroEntityId)
	{
		return Player.FindRecruitmentPortal(PlayerMap, heroEntityId);
	}

	/// <summary>
	/// The hospital the hero lies in; null when it is in no bed.
	/// </summary>
	public EntityPersistentData GetHeroHospitalData(string heroEntityId)
	{
		Map map = PlayerMap;
		if (map == null || string.IsNullOrEmpty(heroEntityId))
		{
			return null;
		}

		foreach (EntityPersistentData fixture in map.Fixtures.Values)
		{
			if (fixture.Hospital != null && fixture.Hospital.HospitalBeds != null && fixture.Hospital.HospitalBeds.ContainsKey(heroEntityId))
			{
				return fixture;
			}
		}
		return null;
	}

	/// <summary>
	/// How many of the player's heroes have this primary attribute (Strength, Agility, Intellect).
	/// </summary>
	public int GetTotalHeroesOfType(string primaryAttribute)
	{
		int total = 0;
		if (GameState.Player == null)
		{
			return total;
		}

		foreach (EntityPersistentData hero in GameState.Player.Heroes.Values)
		{
			StatisticsComponent stats = GetStatistics(hero);
			if (stats != null && stats.PrimaryAttribute == primaryAttribute)
			{
				total++;
			}
		}
		return total;
	}

	/// <summary>
	/// How many of the player's heroes are busy: on a quest, recruiting or injured.
	/// </summary>
	public int GetTotalOccupiedHeroes()
	{
		int total = 0;
		if (GameState.Player == null)
		{
			return total;
		}

		foreach (string heroId in GameState.Player.Heroes.Keys)
		{
			if (!GameState.Player.IsHeroAvailable(heroId))
			{
				total++;
			}
		}
		return total;
	}

	/// <summary>
	/// The sprite of an attribute's icon.
	/// </summary>
	public string MapAttributeToIcon(string attribute)
	{
		return "IconAttribute" + attribute + "@sprite";
	}

	/// <summary>
	/// Gives the player what selling the hero grants (its "OnSell" triggers), removes the hero and
	/// tells the server.
	/// </summary>
	public void SellHero(string heroEntityId)
	{
		EntityPersistentData hero = GetHeroData(heroEntityId);
		if (hero == null)
		{
			GameLog.warn("HeroManager: cannot sell unknown hero " + heroEntityId);
			return;
		}

		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId);
		if (template != null)
		{
			Dictionary<string, object> extraData = new Dictionary<string, object>();
			extraData["heroId"] = heroEntityId;
			ServiceLocator.TriggerManager.HandleTrigger(template, "OnSell", extraData);
		}

		GameState.Player.Heroes.Remove(heroEntityId);

		SellHeroTransaction transaction = new SellHeroTransaction(heroEntityId);
		transaction.queue();
	}

	public void SetHeroStatusLabel(string heroEntityId, UILabel label, GameObject blueBanner, GameObject redBanner)
	{
		SetHeroStatusLabel(heroEntityId, label, blueBanner, redBanner, null, null, HeroLabelMode.All, false);
	}

	/// <summary>
	/// Shows the hero's state on its banner: red for injured, grey for busy on a quest or in a
	/// portal, the defend icon (or blue) for defending, blue with the level when free. With
	/// LevelAndBanner the label always shows the level; with LevelOnly only the level shows and no
	/// banner.
	/// </summary>
	public void SetHeroStatusLabel(string heroEntityId, UILabel label, GameObject blueBanner, GameObject redBanner, GameObject greyBanner, GameObject defendIcon, HeroLabelMode mode, bool atMaxLevel)
	{
		EntityPersistentData hero = GetHeroData(heroEntityId);
		if (hero == null || GameState.Player == null)
		{
			return;
		}

		string levelText = atMaxLevel ? JB.Loc("label_max_level") : hero.GetLevelLabel();
		string statusText = null;
		GameObject banner = blueBanner;
		bool showDefendIcon = false;

		if (GameState.Player.IsHeroInjured(heroEntityId))
		{
			statusText = JB.Loc("status_injured");
			banner = redBanner;
		}
		else if (GameState.Player.IsHeroQuesting(heroEntityId))
		{
			statusText = JB.Loc("status_questing");
			banner = greyBanner != null ? greyBanner : redBanner;
		}
		else if (GameState.Player.IsHeroRecruiting(heroEntityId))
		{
			statusText = JB.Loc("status_recruiting");
			banner = greyBanner != null ? greyBanner : redBanner;
		}
		else if (GameState.Player.IsHeroDefending(heroEntityId))
		{
			statusText = JB.Loc("status_defending");
			showDefendIcon = defendIcon != null;
			banner = showDefendIcon ? null : blueBanner;
		}

		if (mode == HeroLabelMode.LevelOnly)
		{
			banner = null;
			showDefendIcon = false;
		}

		SetActive(blueBanner, banner == blueBanner);
		SetActive(redBanner, banner == redBanner);
		SetActive(greyBanner, banner == greyBanner);
		SetActive(defendIcon, showDefendIcon);

		if (label != null)
		{
			if (mode == HeroLabelMode.All && showDefendIcon)
			{
				label.gameObject.SetActive(false);
			}
			else
			{
				label.gameObject.SetActive(true);
				label.text = (mode == HeroLabelMode.All && statusText != null) ? statusText : levelText;
			}
		}
	}

	private static void SetActive(GameObject go, bool active)
	{
		if (go != null)
		{
			go.SetActive(active);
		}
	}

	private static StatisticsComponent GetStatistics(EntityPersistentData hero)
	{
		if (hero == null)
		{
			return null;
		}
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, true);
		return template != null ? template.GetComponent<StatisticsComponent>() : null;
	}

	private static Map PlayerMap
	{
		get { return GameState.PlayerMap != null ? GameState.PlayerMap : GameState.Map; }
	}
}
