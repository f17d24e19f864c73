/*
 * Maps an input to an output by linear interpolation between sorted X/Y sample points.
 * ParseFromData fills the arrays and their bounds from data, and ProjectCappedValue clamps inputs
 * outside the X range to the end Y values. Parse failures throw through ParseError, so a curve
 * that fails to parse is never left half-checked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PiecewiseCurve
{
    public float[] X;
    public float[] Y;
    public float MaxX = 0;
    public float MinX = 0;
    public float MaxY = 0;
    public float MinY = 0;
    public int Size = 0;
    public string Name;

    /// <summary>
    /// Assumes X is sorted ascending and Y has the same length. Example with X=[0,10,20] and
    /// Y=[0,100,50] at val=15: the loop sets lowerIndex=1, then stops with upperIndex=2. The slope
    /// is (50-100)/(20-10) = -5, and the result is 100 + (-5 × 5) = 75.
    /// </summary>
    public float ProjectCappedValue(float val)
    {
        if (val >= X[X.Length - 1])
        {
            return Y[Y.Length - 1];
        }
        else if (val <= X[0])
        {
            return Y[0];
        }
        else
        {
            int lowerIndex = 0;
            int upperIndex = 0;
            for (int i = 0; i < X.Length; i++)
            {
                if (X[i] < val)
                {
                    lowerIndex = i;
                    upperIndex = i;
                }
                else if (X[i] == val)
                {
                    return Y[i];
                }
                else
                {
                    upperIndex = i;
                    break;
                }
            }

            float lowerX = X[lowerIndex];
            float upperX = X[upperIndex];
            float lowerY = Y[lowerIndex];
            float upperY = Y[upperIndex];

            float lineRise = upperY - lowerY;
            float lineRun = upperX - lowerX;
            float slope = lineRise / lineRun;
            float xOffset = val - lowerX;
            return lowerY + (slope * xOffset);
        }
    }

    /// <summary>
    /// Requires both X and Y to be present, equal in length and non-empty; otherwise it throws
    /// before the bounds are computed.
    /// </summary>
    public void ParseFromData(Dictionary<string, object> data)
    {
        // A null dictionary throws here, before ContainsKey could be called on it.
        if (data == null)
        {
            ParseError("empty dictionary");
        }

        if (data.ContainsKey("X"))
        {
            List<float> ListX = new List<float>();
            var listX = data["X"] as List<object>;
            foreach (object lcv in listX)
            {
                ListX.Add((float)Convert.ToDouble(lcv));
            }

            X = ListX.ToArray();
        }
        else
        {
            ParseError("No X array specified");
        }

        if (data.ContainsKey("Y"))
        {
            List<float> ListY = new List<float>();
            var listY = data["Y"] as List<object>;
            foreach (object lcv in listY)
            {
                ListY.Add((float)Convert.ToDouble(lcv));
            }

            Y = ListY.ToArray();
        }
        else
        {
            ParseError("No Y array specified");
        }

        if (X.Length != Y.Length)
        {
            ParseError("Array size mismatch");
        }

        if (X.Length == 0)
        {
            ParseError("No data");
        }


        // Seeding with int.MinValue and int.MaxValue means the first sample always replaces both
        // bounds.
        MaxX = int.MinValue;
        MinX = int.MaxValue;
        for (int i = 0; i < X.Length; i++)
        {
            float lcv = X[i];
            if (lcv > MaxX)
            {
                MaxX = lcv;
            }
            if (lcv < MinX)
            {
                MinX = lcv;
            }
        }
        MaxY = int.MinValue;
        MinY = int.MaxValue;
        for (int i = 0; i < Y.Length; i++)
        {
            float lcv = Y[i];
            if (lcv > MaxY)
            {
                MaxY = lcv;
            }
            if (lcv < MinY)
            {
                MinY = lcv;
            }
        }

        // Size mirrors the shared length of X and Y.
        Size = X.Length;
    }

    /// <summary>
    /// Projects a fixed set of inputs and discards the results, so its only effect is any exception
    /// thrown along the way.
    /// </summary>
    private void runSanityChecks()
    {
        var tests = new List<float> { -1500000, -3550, -750, 100, 250, 500, 2500, 3000, 15000, 1500000 };
        foreach (float test in tests)
        {
            float val = ProjectCappedValue(test);
        }
    }

    /// <summary>
    /// Always throws, prefixing the message with "Parsing curve failed : ".
    /// </summary>
    private void ParseError(string message)
    {
        throw new System.Exception("Parsing curve failed : " + message);
    }
}
