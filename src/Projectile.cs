using UnityEngine;

/// <summary>
/// A missile in flight (an arrow, a fireball): it travels from where it was fired to its target
/// point at its speed (units a second), rising by its arc at mid-flight, turning along its path when it
/// may rotate. On arrival it runs OnImpactCallback (with Projectile.current naming it, so the
/// impact's effects can start from it) and is removed. It holds still while the fight is paused
/// or in bullet time, and steps with the fight's fixed 1/60 s clock.
/// </summary>
public class Projectile : MonoBehaviour
{
	public const float DEFAULT_SPEED = 900f;

	/// <summary>
	/// The projectile whose impact is being handled, or null.
	/// </summary>
	public static Projectile current;

	public TimeoutHandler OnImpactCallback;

	protected Vector3 from;
	protected Vector3 to;
	protected float speed;
	protected float arc;
	protected bool canRotate;
	protected float distance;
	protected float travelled;
	protected bool isFlying;

	public void Launch(Vector3 from, Vector3 to, float speed, bool canRotate, float arc)
	{
		this.from = from;
		this.to = to;
		this.speed = speed > 0f ? speed : DEFAULT_SPEED;
		this.canRotate = canRotate;
		this.arc = arc;
		distance = Vector3.Distance(new Vector3(from.x, from.y, 0f), new Vector3(to.x, to.y, 0f));
		travelled = 0f;
		isFlying = true;
		gameObject.transform.position = from;
	}

	protected void Update()
	{
		if (!isFlying)
		{
			return;
		}
		CombatManager manager = ServiceLocator.CombatManager;
		if (manager != null && (manager.isPaused || manager.isBulletTime))
		{
			return;
		}

		float step = 1f / 60f;
		if (Application.targetFrameRate == 30)
		{
			step *= 2f;
		}
		travelled += speed * step;
		float t = distance > 0f ? Mathf.Clamp01(travelled / distance) : 1f;

		Vector3 previous = gameObject.transform.position;
		Vector3 pos = Vector3.Lerp(from, to, t);
		pos.y += arc * 4f * t * (1f - t);
		gameObject.transform.position = pos;

		if (canRotate)
		{
			Vector3 direction = pos - previous;
			if (direction.x != 0f || direction.y != 0f)
			{
				gameObject.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
			}
		}

		if (t >= 1f)
		{
			Impact();
		}
	}

	protected void Impact()
	{
		isFlying = false;
		Projectile previous = current;
		current = this;
		if (OnImpactCallback != null)
		{
			OnImpactCallback();
		}
		current = previous;
		GameObject.Destroy(gameObject);
	}
}
