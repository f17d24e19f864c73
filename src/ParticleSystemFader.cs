/*
 * FadeIn and FadeOut set the start and end alpha through StartFade, and Update then moves every
 * particle renderer's alpha between them over the given time, stopping once it arrives.
 */
using UnityEngine;

/// <summary>
/// Fades the particle renderers of a rig attachment in or out with the rig, by the alpha of their
/// materials' colour.
/// </summary>
public class ParticleSystemFader : MonoBehaviour
{
	protected float from;
	protected float to = 1f;
	protected float duration;
	protected float elapsed;
	protected bool fading;

	public void FadeIn(float time)
	{
		StartFade(0f, 1f, time);
	}

	public void FadeOut(float time)
	{
		StartFade(1f, 0f, time);
	}

	protected void StartFade(float fromAlpha, float toAlpha, float time)
	{
		from = fromAlpha;
		to = toAlpha;
		duration = time;
		elapsed = 0f;
		fading = true;
		// A time of zero or less applies the end alpha at once and stops the fade, so Update never
		// divides by a zero duration.
		SetAlpha(time > 0f ? from : to);
		if (time <= 0f)
		{
			fading = false;
		}
	}

	private void Update()
	{
		if (!fading)
		{
			return;
		}

		elapsed += Time.deltaTime;
		// With a 0.5 second fade, 0.25 seconds gives t 0.5, halfway between the two alphas.
		float t = Mathf.Clamp01(elapsed / duration);
		SetAlpha(Mathf.Lerp(from, to, t));
		if (t >= 1f)
		{
			fading = false;
		}
	}

	protected void SetAlpha(float alpha)
	{
		foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
		{
			Renderer renderer = system.GetComponent<Renderer>();
			if (renderer == null || renderer.sharedMaterial == null)
			{
				continue;
			}
			Color color = renderer.material.color;
			color.a = alpha;
			renderer.material.color = color;
		}
	}
}
