/*
 * Integer codes naming the arrow orientations, used in place of an enum.
 */
using UnityEngine;

public class FTUEArrowOrientation
{
    public const int Default = 0;
    public const int DiagonalRightSide = 1;
    public const int DiagonalLeftSide = 2;
    public const int PointingUp = 3;
    public const int DiagonalBottomRightSide = 4;
}
