/*
 * Declares an empty class with no fields or methods, so it stores nothing and handles no events.
 */
using UnityEngine;

public class GameCenterEventListener
{

}
