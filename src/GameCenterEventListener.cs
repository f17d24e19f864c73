using UnityEngine;
using SA.IOSNative.GameKit;

/// <summary>
/// Has no members, so an instance carries no state or behaviour.
/// </summary>
public class GameCenterEventListener
{

}
