/*
 * CombatDelay counts its delay down by the time passed to each Update and calls its handler when
 * the delay crosses zero. CombatAssetComponent records every child particle system's start size in
 * Setup. On Refresh it moves the transform, restores those sizes and passes a sign to each
 * CombatAssetUtil child. Setup must run before Refresh, which uses the Transform and size table
 * that Setup fills.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombatDelay
{
	float Delay;
	TimeoutHandler Handler;

	public CombatDelay(float Delay, TimeoutHandler Handler)
	{
		this.Delay = Delay;
		this.Handler = Handler;
	}

	public void Update (float deltaTime)
	{
		// A delay that starts at zero or below never fires, and Delay stays at or below zero after
		// firing, so the handler runs at most once.
		if ( Delay > 0.0f )
		{
			Delay -= deltaTime;
			
			if ( Delay <= 0.0f )
				Handler();
		}
	}
}

public class CombatAssetComponent : MonoBehaviour
{
	public Transform Transform;
	public Vector3 Offset = Vector3.zero;
	
	public Dictionary<ParticleSystem, float> ParticleSizes = new Dictionary<ParticleSystem, float>();
	
	public void Setup ()
	{
		Transform = gameObject.transform;
		
		ParticleSystem[] Systems = gameObject.GetComponentsInChildren<ParticleSystem>(true);
		
		foreach ( ParticleSystem Sys in Systems )
		{
			// Dictionary.Add throws on a key already present, so a second Setup call on the same
			// component fails.
			ParticleSizes.Add(Sys, Sys.startSize);
		}
	}
	
	public void Refresh ( Vector3 pos, bool invert )
	{
		// -1 when inverted, otherwise 1.
		int multInv = invert ? -1 : 1;
			
		Transform.localPosition = pos + Offset;
		
		foreach ( KeyValuePair<ParticleSystem, float> Sys in ParticleSizes )
		{
			Sys.Key.startSize = Sys.Value;
		}
		
		// Invert child objects
		CombatAssetUtil[] children = gameObject.GetComponentsInChildren<CombatAssetUtil>();
		
		foreach ( CombatAssetUtil child in children )
		{
			child.Refresh(multInv);
		}
	}
}
