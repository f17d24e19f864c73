/*
 * Hero AI that owns find, move-forward, move-to-target and attack actions and links them through
 * their events. While no attack is in progress, each tick picks a state from Entry's status: idle,
 * fire the ability, search, or chase the held target. OnStateChange then switches the actions. An
 * in-range event resumes the attack, and an out-of-range attack pauses it and restores movement. A
 * finished attack clears the target, so the next tick searches again. The routine also plays run
 * or idle animations and sets depth from position.
 */
using UnityEngine;

public class CombatHeroAIRoutine : BaseAIRoutine
{    
	public RigComponent Rig;
    public GameObject Target;

	protected FindTargetAIAction FindTarget;
	protected MoveForwardAIAction MoveForward;
	protected MoveToTargetAIAction MoveToTarget;
    protected AttackTargetAIAction AttackTarget;

	protected Vector3 faceRight = new Vector3(0.75f, 0.75f, 1f);
	protected Vector3 faceLeft = new Vector3(-0.75f, 0.75f, 1f);

	protected Vector3 lastPos = Vector3.zero;
	protected string movementAnim = "FrontRun";
	protected Vector2 currentTile = Vector2.zero;

	public override int FrameFrequency
	{
		get
		{
			return 0;
		}
	}

	/// <summary>
	/// Order matters: base.Init creates the action list before each action's Init registers with
	/// this routine, so Routine is set first.
	/// </summary>
	public void Init(CombatEntryComponent entry, RigComponent rig)
	{
        base.Init();

		Entry = entry;
		Rig = rig;

		lastPos = Entry.gameObject.transform.position;

		FindTarget = new FindTargetAIAction();
		MoveForward = new MoveForwardAIAction();
		MoveToTarget = new MoveToTargetAIAction();
        AttackTarget = new AttackTargetAIAction();
        FindTarget.Routine = this;
        MoveForward.Routine = this;
        MoveToTarget.Routine = this;
        AttackTarget.Routine = this;
		FindTarget.Init(entry);
		MoveForward.Init(entry);
		MoveToTarget.Init(entry);
        AttackTarget.Init(entry, rig);
		FindTarget.OnTargetFound += OnTargetFound;
		FindTarget.OnTargetNotFound += OnTargetNotFound;
		MoveToTarget.OnAttackInRange += OnAttackInRange;
		AttackTarget.OnAttackStart += OnAttackStart;
		AttackTarget.OnAttackEnd += OnAttackEnd;
        AttackTarget.OnAttackOutOfRange += OnAttackOutOfRange;

		// The actions start enabled, so turning them off here skips OnEnable. The attack stays
		// enabled but paused until OnAttackInRange.
		FindTarget.enabled = false;
		MoveForward.enabled = false;
		MoveToTarget.enabled = false;
        AttackTarget.enabled = true;
        AttackTarget.Pause();
	}

	public override void OnUpdate(int delta)
    {
        if (!Entry.IsAttacking)
        {
            if (!Entry.IsAlive || !ServiceLocator.CombatManager.isActive)
            {
                SetState(AIState.Idle);
            }
            else if (Entry.IsAbilityReady && !Entry.Team.IsOffense && !Entry.IsAbilityUsePrevented && Entry.WillAbilityHit())
            {
                SetState(AIState.UseAbility);
            }
            else if (Entry.CurrentTarget == null || !Entry.CurrentTarget.IsAlive)
            {
                SetState(AIState.FindTarget);
                // SetState does nothing when the state is already FindTarget, so this line
                // restarts a search that OnTargetFound switched off.
                if (!FindTarget.enabled)
                {
					FindTarget.enabled = true;
                }
            }
            else
            {
                SetState(AIState.HasTarget);
            }
        }

		UpdateAnimation();
        Entry.UpdateHealthBar();

		Vector3 pos = Entry.gameObject.transform.position;
		// z = (x − 10000) / 1000 + (y − 10000) / 10, so y weighs 100 times more than x. Example:
		// (500, 200) gives −9.5 − 980 = −989.5.
		float zScore = (10000f - pos.x) / -1000f + (10000f - pos.y) / -10f;
		pos.z = zScore;
		Entry.gameObject.transform.position = pos;
	}

	public override void OnStateChange(AIState oldState, AIState newState)
	{
        ClearActions();
		switch(newState)
		{
			case AIState.FindTarget:
				FindTarget.enabled = true;
				MoveForward.enabled = true;
				break;
			case AIState.HasTarget:
				MoveToTarget.enabled = true;
				MoveForward.enabled = false;
				FindTarget.enabled = false;
				break;
			// The ability fires once on entering the state; the actions stay cleared until the
			// state changes.
			case AIState.UseAbility:
                Entry.FireAbility();
				break;
		}
	}

	public void OnTargetFound(CombatEntryComponent entry, string priority)
	{
        Entry.CurrentTarget = entry;
        Entry.CurrentPriority = priority;
		Target = entry.gameObject;
		FindTarget.enabled = false;
		int tileDist = Entry.GetTileDistance(Entry.CurrentTarget);
		// Keeps the tile distance at the moment the target is acquired.
		Entry.InitialTargetTileDist = tileDist;
	}
	
	public void OnTargetNotFound()
	{
		MoveForward.enabled = true;
		FindTarget.enabled = true;
	}

	public void OnAttackStart()
	{
		MoveToTarget.enabled = false;
		MoveForward.enabled = false;
	}

	public void OnAttackEnd()
	{
        Entry.CurrentTarget = null;
	}

    public void OnAttackOutOfRange()
    {
        MoveToTarget.enabled = true;
        AttackTarget.Pause();
    }

	public void OnAttackInRange()
	{
		AttackTarget.Resume();
		MoveToTarget.enabled = false;
	}

	public void UpdateAnimation()
	{
		if (Entry.IsAlive) {
			bool allowMovement = true;
			IFormation formation = Entry.Formation;
			if (formation != null) {
				if (formation.IsOutOfBounds(Entry, formation.GetBoundaries())) {
					allowMovement = false;
				}
			}

			if (!Entry.IsAttacking) {
				// movement
				float deltaV = Vector3.Distance(lastPos, Entry.gameObject.transform.position);

				// The run animation plays only when the hero moved since the last tick, is inside
				// formation bounds and has a movement action on; Rig must be non-null here.
				if (allowMovement && deltaV > 0f &&
					(MoveToTarget.enabled || MoveForward.enabled)) {
					bool shouldRandomize = false;
					if (Rig.CurrentAnimation != Rig.GetSpineAnimationName(movementAnim)) {
						shouldRandomize = true;
					}
	
					Rig.PlayAnimation(movementAnim, true, true, false, false);
					// The random offset is applied only when switching into the run animation, not
					// on every tick.
					if (shouldRandomize)
					{
						Rig.SkeletonController.ApplyRandomOffset();
					}
				} else {
					Rig.PlayAnimation("PvpIdle", true, true, false, false);
         		}
			}

			lastPos = Entry.gameObject.transform.position;
		}
	}
}
