using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's free heroes walking about the town map. Each hero that is not on a quest, in a
/// portal or injured gets a rig (its character with a RigComponent and a tappable
/// InteractionController) that idles, then walks to a random free tile, and so on. A tapped rig
/// stops until ResumeWalk. Rigs can be hidden (while placing buildings) and made untappable.
/// </summary>
public class MapRigsManager : BaseUpdateable
{
	/// <summary>
	/// Walking speed in world units a second.
	/// </summary>
	private const float WALK_SPEED = 60f;
	private const float MIN_IDLE_SECONDS = 3f;
	private const float MAX_IDLE_SECONDS = 8f;

	private class MapRig
	{
		public string EntityId;
		public GameObject GameObject;
		public RigComponent Rig;
		public bool IsWalking;
		public bool IsPaused;
		public Vector3 Target;
		public float IdleUntil;
	}

	protected MapScene m_Scene;
	protected Map m_Map;
	protected Player m_Player;
	protected bool m_IsReadOnly;
	protected bool m_IsVisible = true;
	protected bool m_IsInteractive = true;
	protected float m_LastUpdateTime;

	private Dictionary<string, MapRig> m_Rigs = new Dictionary<string, MapRig>();

	public MapRigsManager(MapScene scene, Map map, Player player, bool isReadOnly)
	{
		m_Scene = scene;
		m_Map = map;
		m_Player = player;
		m_IsReadOnly = isReadOnly;
		m_LastUpdateTime = Time.time;

		RefreshHeroes();
		QueueForUpdates();
	}

	public override int FrameFrequency
	{
		get { return 0; }
	}

	public override string Name
	{
		get { return "MapRigsManager"; }
	}

	/// <summary>
	/// Brings the rigs in line with the heroes: a rig for each free hero, none for the others.
	/// </summary>
	public void RefreshHeroes()
	{
		if (m_Player == null || m_Player.Heroes == null)
		{
			return;
		}

		List<string> gone = new List<string>();
		foreach (string heroId in m_Rigs.Keys)
		{
			if (!ShouldWalk(heroId))
			{
				gone.Add(heroId);
			}
		}
		foreach (string heroId in gone)
		{
			RemoveRig(heroId);
		}

		foreach (KeyValuePair<string, EntityPersistentData> hero in m_Player.Heroes)
		{
			if (!m_Rigs.ContainsKey(hero.Key) && ShouldWalk(hero.Key))
			{
				AddRig(hero.Value);
			}
		}
	}

	public void ShowRigs()
	{
		m_IsVisible = true;
		foreach (MapRig rig in m_Rigs.Values)
		{
			if (rig.GameObject != null)
			{
				rig.GameObject.SetActive(true);
			}
		}
	}

	public void HideRigs()
	{
		m_IsVisible = false;
		foreach (MapRig rig in m_Rigs.Values)
		{
			if (rig.GameObject != null)
			{
				rig.GameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Whether the rigs can be tapped.
	/// </summary>
	public void SetInteractive(bool interactive)
	{
		m_IsInteractive = interactive;
		foreach (MapRig rig in m_Rigs.Values)
		{
			ApplyInteractive(rig);
		}
	}

	/// <summary>
	/// A rig stopped by a tap starts walking again.
	/// </summary>
	public void ResumeWalk(string entityId)
	{
		MapRig rig;
		if (m_Rigs.TryGetValue(entityId, out rig))
		{
			rig.IsPaused = false;
			rig.IsWalking = false;
			rig.IdleUntil = Time.time + Random.Range(0f, MIN_IDLE_SECONDS);
		}
	}

	/// <summary>
	/// Removes every rig and stops updating.
	/// </summary>
	public void Clear()
	{
		foreach (MapRig rig in m_Rigs.Values)
		{
			if (rig.GameObject != null)
			{
				Object.Destroy(rig.GameObject);
			}
		}
		m_Rigs.Clear();
		RemoveForUpdates();
	}

	public override void Update(int delta)
	{
		float now = Time.time;
		float elapsed = now - m_LastUpdateTime;
		m_LastUpdateTime = now;
		if (!m_IsVisible)
		{
			return;
		}

		GameObject selected = m_Scene != null ? m_Scene.SelectedFixture : null;
		foreach (MapRig rig in m_Rigs.Values)
		{
			if (rig.GameObject == null || rig.Rig == null || !rig.Rig.IsLoaded)
			{
				continue;
			}

			if (selected != null && selected == rig.GameObject && !rig.IsPaused)
			{
				// A tapped rig stands still, facing the player, until ResumeWalk.
				rig.IsPaused = true;
				rig.IsWalking = false;
				rig.Rig.PlayDefaultAnimation();
			}
			if (rig.IsPaused)
			{
				continue;
			}

			if (rig.IsWalking)
			{
				Walk(rig, elapsed);
			}
			else if (now >= rig.IdleUntil)
			{
				StartWalk(rig);
			}
		}
	}

	private bool ShouldWalk(string heroId)
	{
		return m_Player.Heroes.ContainsKey(heroId) && m_Player.IsHeroAvailable(heroId);
	}

	private void AddRig(EntityPersistentData hero)
	{
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, true);
		AssetComponent asset = template != null ? template.GetComponent<AssetComponent>() : null;
		if (asset == null)
		{
			return;
		}

		JuiceboxCharacterController character = JuiceboxCharacterController.LoadCharacter(asset, ServiceLocator.GameboardUIRoot);
		if (character == null)
		{
			return;
		}

		MapRig rig = new MapRig();
		rig.EntityId = hero.EntityId;
		rig.GameObject = character.gameObject;
		rig.GameObject.name = "Rig_" + hero.EntityId;
		SetPosition(rig, RandomFreeTilePosition());

		rig.Rig = rig.GameObject.AddComponent<RigComponent>();
		rig.Rig.EntityId = hero.EntityId;
		rig.Rig.EntityTemplateId = hero.EntityTemplateId;
		rig.Rig.Init(hero, "TownIdle", delegate
		{
			rig.Rig.PlayDefaultAnimation();
		});

		InteractionController interaction = rig.GameObject.AddComponent<InteractionController>();
		interaction.InitRig(hero, m_IsReadOnly);

		rig.IdleUntil = Time.time + Random.Range(MIN_IDLE_SECONDS, MAX_IDLE_SECONDS);
		rig.GameObject.SetActive(m_IsVisible);
		ApplyInteractive(rig);
		m_Rigs[hero.EntityId] = rig;
	}

	private void RemoveRig(string heroId)
	{
		MapRig rig;
		if (m_Rigs.TryGetValue(heroId, out rig))
		{
			if (rig.GameObject != null)
			{
				Object.Destroy(rig.GameObject);
			}
			m_Rigs.Remove(heroId);
		}
	}

	private void ApplyInteractive(MapRig rig)
	{
		if (rig.GameObject == null)
		{
			return;
		}
		BoxCollider collider = rig.GameObject.GetComponent<BoxCollider>();
		if (collider != null)
		{
			collider.enabled = m_IsInteractive && !m_IsReadOnly;
		}
	}

	private void StartWalk(MapRig rig)
	{
		rig.Target = RandomFreeTilePosition();
		rig.IsWalking = true;

		Vector3 from = rig.GameObject.transform.position;
		// Walking down the screen shows the rig's front, up the screen its back.
		if (rig.Target.y <= from.y)
		{
			rig.Rig.PlayFrontWalkAnimation();
		}
		else
		{
			rig.Rig.PlayBackWalkAnimation();
		}

		Vector3 scale = rig.GameObject.transform.localScale;
		float facing = rig.Target.x >= from.x ? 1f : -1f;
		rig.GameObject.transform.localScale = new Vector3(Mathf.Abs(scale.x) * facing, scale.y, scale.z);
	}

	private void Walk(MapRig rig, float elapsed)
	{
		Vector3 from = rig.GameObject.transform.position;
		Vector3 flatFrom = new Vector3(from.x, from.y, 0f);
		Vector3 toTarget = rig.Target - flatFrom;
		float step = WALK_SPEED * elapsed;

		if (toTarget.magnitude <= step)
		{
			SetPosition(rig, rig.Target);
			rig.IsWalking = false;
			rig.IdleUntil = Time.time + Random.Range(MIN_IDLE_SECONDS, MAX_IDLE_SECONDS);
			rig.Rig.PlayDefaultAnimation();
		}
		else
		{
			SetPosition(rig, flatFrom + toTarget.normalized * step);
		}
	}

	/// <summary>
	/// Places the rig, its depth sorted like the fixtures: lower and further right draws in front.
	/// </summary>
	private static void SetPosition(MapRig rig, Vector3 position)
	{
		float z = position.x / 1000f + (10000 - position.y) / -10f;
		rig.GameObject.transform.position = new Vector3(position.x, position.y, z);
	}

	/// <summary>
	/// The centre of a random tile no building stands on (the map's centre when none is found).
	/// </summary>
	private Vector3 RandomFreeTilePosition()
	{
		if (m_Scene == null || m_Map == null)
		{
			return Vector3.zero;
		}

		for (int attempt = 0; attempt < 20; attempt++)
		{
			int x = Random.Range(m_Map.MinTileX, m_Map.MaxTileX + 1);
			int y = Random.Range(m_Map.MinTileY, m_Map.MaxTileY + 1);
			if (!m_Map.IsTileOccupied(x, y))
			{
				return m_Scene.GetTilePosition(x + 0.5f, y + 0.5f);
			}
		}
		return m_Scene.GetTilePosition((m_Map.MinTileX + m_Map.MaxTileX) / 2f, (m_Map.MinTileY + m_Map.MaxTileY) / 2f);
	}
}
