/*
 * Move-to-target variant that waits a random number of firings after each enable and draws a
 * random acceleration of 30–40. It then moves toward a live current target, or straight forwards
 * when there is none, and stays put while outside formation bounds.
 */
using UnityEngine;

public class MoveForwardAIAction : MoveToTargetAIAction
{	
	protected CombatEntryComponent moveTarget;

	protected int frameCounter = 0;
	protected int startFrame = 0;

	public override void OnEnable()
	{
        base.OnEnable();
		frameCounter = 0;
		// The delay counts firings of this action, not seconds.
		startFrame = Util.CombatRandom.Next(0, 10);
        Entry.CurrentAcceleration = Util.CombatRandom.NextFloat(30f, 40f);
	}

	public override void OnUpdate(float delta)
	{
        if (Entry.IsAttacking)
        {
            return;
        }

		if (frameCounter < startFrame)
		{
			frameCounter++;
			return;
		}

		IFormation formation = Entry.Formation;
		if (formation != null) {
			if (formation.IsOutOfBounds (Entry, formation.GetBoundaries ())) {
				IsOutOfBounds = true;
				return;
			}
				
		}

		IsOutOfBounds = false;

		moveTarget = Entry.CurrentTarget;
		if (moveTarget != null && moveTarget.IsAlive)
		{
			MoveTowards(moveTarget, delta);
		}
		else
		{
			MoveForwards(delta);
		}
	}
}
