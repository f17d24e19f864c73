/*
 * A Unity behaviour whose Start and Update callbacks do nothing.
 */
using UnityEngine;

public class LimitedTimeOfferSetComponent : MonoBehaviour
{
	private void Start()
	{
	}
	
	private void Update()
	{
	}
}
