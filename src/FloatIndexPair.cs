/*
 * Holds a float value alongside an integer index, both set by the constructor.
 */
using UnityEngine;

[System.Serializable]
public class FloatIndexPair
{
    public float Value;
    public int   Index;

    public FloatIndexPair(float val, int index)
    {
        this.Value = val;
        this.Index = index;
    }
}
