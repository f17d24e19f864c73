/*
 * Declares a component with no data or behavior beyond BaseComponent.
 */
using UnityEngine;

public class SoundComponent : BaseComponent
{
}
