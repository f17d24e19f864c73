using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Heals the player's injured heroes. Hospitals register as their fixtures load; a hero admitted
/// to a bed heals over the injury's duration, and the manager (ticking on the update queue)
/// discharges heroes whose time is up. Admitting, discharging and rushing change the local state
/// at once and send the matching HospitalService transaction.
/// </summary>
public class HospitalManager : BaseUpdateable
{
	private const string RESOURCE_PREMIUM = "e_resource_premium";
	private const string RESOURCE_TIME = "e_resource_time_seconds";

	private List<string> m_Hospitals = new List<string>();
	private bool m_IsQueued = false;

	public HospitalManager()
	{
	}

	// Every frame, so a healed hero leaves the bed before an open HospitalPopup's slot sees its time run out
	// (the popup takes any bed it does not show for a hero of its list).
	public override int FrameFrequency
	{
		get { return 0; }
	}

	public override string Name
	{
		get { return "HospitalManager"; }
	}

	public bool IsRegistered(string hospitalEntityId)
	{
		return m_Hospitals.Contains(hospitalEntityId);
	}

	/// <summary>
	/// Adds a hospital fixture to those checked for healed heroes; the first registration starts
	/// the manager's ticking.
	/// </summary>
	public void RegisterHospital(string hospitalEntityId)
	{
		if (string.IsNullOrEmpty(hospitalEntityId) || m_Hospitals.Contains(hospitalEntityId))
		{
			return;
		}
		m_Hospitals.Add(hospitalEntityId);

		if (!m_IsQueued && ServiceLocator.UpdateQueue != null)
		{
			m_IsQueued = true;
			QueueForUpdates();
		}
	}

	/// <summary>
	/// Puts the hero in a bed of the hospital from now.
	/// </summary>
	public void AdmitPatient(string heroEntityId, string hospitalEntityId)
	{
		EntityPersistentData hospital = GetHospital(hospitalEntityId);
		if (hospital == null)
		{
			GameLog.warn("HospitalManager: no hospital " + hospitalEntityId);
			return;
		}
		if (hospital.Hospital == null)
		{
			hospital.Hospital = new HospitalData();
			hospital.Hospital.Data = hospital;
		}

		hospital.Hospital.HospitalBeds[heroEntityId] = (int)NowSeconds();

		HospitalAdmitTransaction transaction = new HospitalAdmitTransaction(hospitalEntityId, heroEntityId);
		transaction.queue();
	}

	/// <summary>
	/// Takes the hero out of the bed; the time healed in it is kept, so the hero's injury is what
	/// remains.
	/// </summary>
	public void DischargePatient(string heroEntityId, string hospitalEntityId)
	{
		EntityPersistentData hospital = GetHospital(hospitalEntityId);
		EntityPersistentData hero = GetHero(heroEntityId);
		if (hospital == null || hospital.Hospital == null || !hospital.Hospital.HospitalBeds.ContainsKey(heroEntityId))
		{
			return;
		}

		HospitalComponent component = GetComponent(hospital);
		int remaining = (component != null && hero != null) ? component.GetTimeRemaining(hospital, hero) : 0;
		hospital.Hospital.HospitalBeds.Remove(heroEntityId);

		if (hero != null && hero.Stats != null)
		{
			if (remaining > 0)
			{
				hero.Stats.InjuryDuration = remaining;
			}
			else
			{
				Heal(hero);
			}
		}

		HospitalDischargeTransaction transaction = new HospitalDischargeTransaction(hospitalEntityId, heroEntityId);
		transaction.queue();
	}

	/// <summary>
	/// Heals at once a hero not in a bed, paying for the whole injury; false when the player
	/// cannot pay.
	/// </summary>
	public bool RushPatient(string heroEntityId)
	{
		return RushPatient(heroEntityId, null);
	}

	/// <summary>
	/// Heals at once a hero, paying for the time left in the hospital's bed (or the whole injury
	/// when hospitalEntityId is null); false when the player cannot pay.
	/// </summary>
	public bool RushPatient(string heroEntityId, string hospitalEntityId)
	{
		EntityPersistentData hero = GetHero(heroEntityId);
		if (hero == null || hero.Stats == null)
		{
			return false;
		}

		EntityPersistentData hospital = hospitalEntityId != null ? GetHospital(hospitalEntityId) : null;
		HospitalComponent component = hospital != null ? GetComponent(hospital) : FirstHospitalComponent();
		int time = (hospital != null && component != null && component.HasHero(hospital, heroEntityId))
			? component.GetTimeRemaining(hospital, hero)
			: (int)Math.Ceiling(hero.Stats.InjuryDuration);

		if (time > 0 && !Pay(component, time, "rush", hero.EntityTemplateId))
		{
			return false;
		}

		if (hospital != null && hospital.Hospital != null)
		{
			hospital.Hospital.HospitalBeds.Remove(heroEntityId);
		}
		Heal(hero);

		HospitalRushHeroTransaction transaction = new HospitalRushHeroTransaction(hospitalEntityId, heroEntityId);
		transaction.queue();
		return true;
	}

	/// <summary>
	/// Seconds needed to heal every injured hero: the time left in bed for heroes in a hospital,
	/// the whole injury for the others.
	/// </summary>
	public double GetRushAllTime()
	{
		double total = 0;
		if (GameState.Player == null)
		{
			return total;
		}

		foreach (EntityPersistentData hero in GameState.Player.Heroes.Values)
		{
			total += GetHealTimeRemaining(hero);
		}
		return total;
	}

	public bool CanRushAllPatients()
	{
		int time = (int)Math.Ceiling(GetRushAllTime());
		if (time <= 0)
		{
			return true;
		}
		return GameState.Player.GetResourceValue(RESOURCE_PREMIUM) >= RushCost(FirstHospitalComponent(), time);
	}

	/// <summary>
	/// Pays for and heals every injured hero and empties the beds.
	/// </summary>
	public void RushAllPatients()
	{
		int time = (int)Math.Ceiling(GetRushAllTime());
		if (time > 0 && !Pay(FirstHospitalComponent(), time, "rush_all", null))
		{
			return;
		}

		foreach (string hospitalId in m_Hospitals)
		{
			EntityPersistentData hospital = GetHospital(hospitalId);
			if (hospital != null && hospital.Hospital != null)
			{
				hospital.Hospital.HospitalBeds.Clear();
			}
		}
		foreach (EntityPersistentData hero in GameState.Player.Heroes.Values)
		{
			if (IsInjured(hero))
			{
				Heal(hero);
			}
		}

		HospitalRushAllHeroesTransaction transaction = new HospitalRushAllHeroesTransaction();
		transaction.queue();
	}

	/// <summary>
	/// Discharges healed heroes from the registered hospitals.
	/// </summary>
	public override void Update(int delta)
	{
		if (GameState.Player == null)
		{
			return;
		}

		foreach (string hospitalId in m_Hospitals)
		{
			EntityPersistentData hospital = GetHospital(hospitalId);
			HospitalComponent component = GetComponent(hospital);
			if (hospital == null || hospital.Hospital == null || component == null || hospital.Hospital.HospitalBeds.Count == 0)
			{
				continue;
			}

			List<string> healed = new List<string>();
			foreach (string heroId in hospital.Hospital.HospitalBeds.Keys)
			{
				EntityPersistentData hero = GetHero(heroId);
				if (hero == null || component.GetTimeRemaining(hospital, hero) <= 0)
				{
					healed.Add(heroId);
				}
			}

			foreach (string heroId in healed)
			{
				hospital.Hospital.HospitalBeds.Remove(heroId);
				EntityPersistentData hero = GetHero(heroId);
				if (hero != null)
				{
					Heal(hero);
					GameLog.info("HospitalManager: " + heroId + " healed");
				}
			}
		}
	}

	/// <summary>
	/// The seconds still needed to heal the hero: in a bed, the time left there; otherwise the
	/// whole injury.
	/// </summary>
	private double GetHealTimeRemaining(EntityPersistentData hero)
	{
		if (!IsInjured(hero))
		{
			return 0;
		}

		foreach (string hospitalId in m_Hospitals)
		{
			EntityPersistentData hospital = GetHospital(hospitalId);
			HospitalComponent component = GetComponent(hospital);
			if (component != null && component.HasHero(hospital, hero.EntityId))
			{
				return component.GetTimeRemaining(hospital, hero);
			}
		}
		return hero.Stats.InjuryDuration;
	}

	private static bool IsInjured(EntityPersistentData hero)
	{
		return hero != null && hero.Stats != null && !string.IsNullOrEmpty(hero.Stats.InjurySeverity) && hero.Stats.InjuryDuration > 0;
	}

	private static void Heal(EntityPersistentData hero)
	{
		if (hero.Stats == null)
		{
			return;
		}
		hero.Stats.InjurySeverity = null;
		hero.Stats.InjuryTime = 0;
		hero.Stats.InjuryDuration = 0;
		hero.Stats.InjuryPriority = 0;
	}

	/// <summary>
	/// The premium cost of rushing the time: the hospital's "Rush" heal requirements when it has
	/// them, the standard time price otherwise.
	/// </summary>
	private int RushCost(HospitalComponent component, int time)
	{
		if (component != null && component.HealRequirements != null && component.HealRequirements.HasRequirements("Rush"))
		{
			Dictionary<string, int> amounts = component.HealRequirements.GetConsumeAmounts("Rush", RushArgs(time));
			int cost;
			return amounts.TryGetValue(RESOURCE_PREMIUM, out cost) ? cost : 0;
		}
		return ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(RESOURCE_TIME, time, false);
	}

	private bool Pay(HospitalComponent component, int time, string action, string heroTemplateId)
	{
		int cost = RushCost(component, time);
		if (component != null && component.HealRequirements != null && component.HealRequirements.HasRequirements("Rush"))
		{
			Dictionary<string, object> args = RushArgs(time);
			if (!component.HealRequirements.Check("Rush", null, args).Success)
			{
				return false;
			}
			component.HealRequirements.Process("Rush", null, args);
		}
		else
		{
			if (GameState.Player.GetResourceValue(RESOURCE_PREMIUM) < cost)
			{
				return false;
			}
			GameState.Player.GrantResource(RESOURCE_PREMIUM, -cost);
		}

		if (cost > 0)
		{
			ServiceLocator.Stats.Purchase(RESOURCE_TIME, RESOURCE_PREMIUM, cost, time, "hospital", action, heroTemplateId ?? string.Empty);
		}
		return true;
	}

	private static Dictionary<string, object> RushArgs(int time)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		args["timeRemaining"] = time;
		return args;
	}

	private HospitalComponent FirstHospitalComponent()
	{
		foreach (string hospitalId in m_Hospitals)
		{
			HospitalComponent component = GetComponent(GetHospital(hospitalId));
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	private static EntityPersistentData GetHospital(string hospitalEntityId)
	{
		Map map = GameState.PlayerMap != null ? GameState.PlayerMap : GameState.Map;
		EntityPersistentData hospital;
		if (hospitalEntityId == null || map == null || !map.Fixtures.TryGetValue(hospitalEntityId, out hospital))
		{
			return null;
		}
		return hospital;
	}

	private static HospitalComponent GetComponent(EntityPersistentData hospital)
	{
		if (hospital == null)
		{
			return null;
		}
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(hospital.EntityTemplateId, true);
		return template != null ? template.GetComponent<HospitalComponent>() : null;
	}

	private static EntityPersistentData GetHero(string heroEntityId)
	{
		EntityPersistentData hero;
		if (heroEntityId == null || GameState.Player == null || !GameState.Player.Heroes.TryGetValue(heroEntityId, out hero))
		{
			return null;
		}
		return hero;
	}

	private static double NowSeconds()
	{
		return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
	}
}
