/*
 * Adds no fields or behaviour beyond BaseComponent.
 */
using UnityEngine;


public class MorphableBuildingComponent : BaseComponent
{
}
