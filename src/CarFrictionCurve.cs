using UnityEngine;

/// <summary>
/// A tyre's grip against slip: rises in a straight line to peakValue at peakSlip, falls in a
/// straight line to maxValue at maxSlip and stays there. Slip counts by its size.
/// </summary>
[System.Serializable]
public class CarFrictionCurve
{
    public float peakSlip = 2.0f;
    public float peakValue = 1000.0f;
    public float maxSlip = 5.0f;
    public float maxValue = 800.0f;

    public virtual float Evaluate(float slip){
        float s = Mathf.Abs(slip);
        if (s <= peakSlip)
            return peakValue * s / peakSlip;
        return Mathf.Lerp(peakValue, maxValue, Mathf.InverseLerp(peakSlip, maxSlip, s));
    }
}
