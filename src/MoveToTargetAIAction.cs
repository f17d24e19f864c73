using UnityEngine;

/// <summary>
/// Walks the fighter toward its current target until the combat action it picked can reach it,
/// then raises OnAttackInRange. The pace builds up by the fighter's CurrentAcceleration each
/// second to its top speed (MovementSpeed tiles a second, half a tile wide per tile). A fighter
/// held by its formation (IsOutOfBounds) stands still.
/// </summary>
public class MoveToTargetAIAction : BaseAIAction
{
	public const float DEFAULT_ACCELERATION = 35f;

	public CombatEntryComponent Entry;
	public bool IsOutOfBounds;

	public delegate void AttackInRangeHandler();
	public event AttackInRangeHandler OnAttackInRange = delegate{};

	protected float currentSpeed;

	public void Init(CombatEntryComponent entry)
	{
		base.Init();
		Entry = entry;
	}

	public override void OnEnable()
	{
		base.OnEnable();
		currentSpeed = 0f;
	}

	public override void OnUpdate(float delta)
	{
		if (Entry.IsAttacking)
		{
			return;
		}

		CombatEntryComponent target = Entry.CurrentTarget;
		if (target == null || !target.IsAlive)
		{
			return;
		}

		if (Entry.CurrentCombatAction != null && Entry.CanAttackTargetWithAction(Entry.CurrentCombatAction, target))
		{
			currentSpeed = 0f;
			OnAttackInRange();
			return;
		}

		IFormation formation = Entry.Formation;
		IsOutOfBounds = formation != null && formation.IsOutOfBounds(Entry, formation.GetBoundaries());
		if (IsOutOfBounds)
		{
			currentSpeed = 0f;
			return;
		}

		MoveTowards(target, delta);
	}

	protected float TileWidth
	{
		get
		{
			MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
			return map != null ? map.tileWidth : 123f;
		}
	}

	/// <summary>
	/// The distance to cover this step, after speeding up toward the fighter's top speed.
	/// </summary>
	protected float NextStep(float delta)
	{
		float acceleration = Entry.CurrentAcceleration > 0f ? Entry.CurrentAcceleration : DEFAULT_ACCELERATION;
		float topSpeed = Entry.GetStats()[StatisticsComponent.STAT_MOVE_SPEED] * TileWidth / 2f;
		currentSpeed = Mathf.Min(topSpeed, currentSpeed + acceleration * delta);
		return currentSpeed * delta;
	}

	protected void MoveTowards(CombatEntryComponent target, float delta)
	{
		Vector3 pos = Entry.gameObject.transform.position;
		Vector3 goal = target.gameObject.transform.position;
		Vector3 direction = new Vector3(goal.x - pos.x, goal.y - pos.y, 0f);
		float distance = direction.magnitude;
		if (distance <= 0f)
		{
			return;
		}
		float step = Mathf.Min(distance, NextStep(delta));
		Entry.gameObject.transform.position = pos + direction / distance * step;
	}

	/// <summary>
	/// Advances along the lane toward the other side: toward higher tile columns for the offense,
	/// lower for the defense.
	/// </summary>
	protected void MoveForwards(float delta)
	{
		MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		Vector3 lane = map != null ? map.GetTilePosition(1, 0) - map.GetTilePosition(0, 0) : new Vector3(1f, 0.6f, 0f);
		lane.z = 0f;
		if (!Entry.Team.IsOffense)
		{
			lane = -lane;
		}
		Entry.gameObject.transform.position += lane.normalized * NextStep(delta);
	}
}
