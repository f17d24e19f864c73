/*
 * Wraps System.Random so a caller can fix the sequence with SetSeed and, in the editor, log each
 * draw under a key.
 */
using UnityEngine;
using System;

public class SeededRandom
{
    private System.Random Generator = new System.Random();

    public SeededRandom()
    {

    }

    public void SetSeed(int seed)
    {
        // Replacing the generator restarts the sequence, so the same seed yields the same draws.
        Generator = new System.Random(seed);
    }

    public int Next(int floor, int ceil, string logKey = null)
    {
        int result = Generator.Next(floor, ceil);
        if (!string.IsNullOrEmpty(logKey) && GameConstants.isEditor)
        {
            Util.StoreLog(logKey + ":" + result);
        }
        return result;
    }

    public float NextFloat(float floor, float ceil, string logKey = null)
    {
        // Result lies in [floor, ceil) since NextDouble is below 1.
        float result = floor + (float)Generator.NextDouble() * (ceil - floor);
        if (!string.IsNullOrEmpty(logKey) && GameConstants.isEditor)
        {
            Util.StoreLog(logKey + ":" + result);
        }
        return result;
    }
}
