/*
 * Checks that PiecewiseCurve interpolates linearly between its points and holds the end values
 * outside them.
 */
using System.Collections.Generic;
using Xunit;

public class CurveTests
{
	[Fact]
	public void GrowthCurveInterpolatesBetweenPointsAndClampsOutside()
	{
		PiecewiseCurve curve = new PiecewiseCurve();
		curve.ParseFromData(new Dictionary<string, object>
		{
			{ "X", new List<object> { 1, 5, 10 } },
			{ "Y", new List<object> { 100, 500, 600 } },
		});

		// 3 lies halfway from 1 to 5, giving 100 + 0.5 × 400 = 300; 9 lies 4/5 of the way from 5
		// to 10, giving 500 + 0.8 × 100 = 580.
		Assert.Equal(300f, curve.ProjectCappedValue(3));
		Assert.Equal(580f, curve.ProjectCappedValue(9));
		Assert.Equal(500f, curve.ProjectCappedValue(5));
		Assert.Equal(100f, curve.ProjectCappedValue(0));
		Assert.Equal(600f, curve.ProjectCappedValue(20));
	}
}
