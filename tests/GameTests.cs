using UnityEngine;
using Xunit;

// the tests share the engine's static state (time, saved preferences, loaded level)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    public GameTests()
    {
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1;
    }

    private static void AssertNear(float expected, float actual) { Assert.Equal(expected, actual, 3); }

    [Fact]
    public void FrictionCurveRisesFallsAndStays()
    {
        CarFrictionCurve curve = new CarFrictionCurve();
        AssertNear(500, curve.Evaluate(-1));
        AssertNear(900, curve.Evaluate(3.5f));
        AssertNear(800, curve.Evaluate(7));
    }
}
