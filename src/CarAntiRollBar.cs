using UnityEngine;

/// <summary>
/// The anti-roll bar of one axle: pushes the body up at the more compressed wheel and down at the
/// other, by the difference of their suspension travel.
/// </summary>
[System.Serializable]
public class CarAntiRollBar : MonoBehaviour
{
    public CarWheel WheelL;
    public CarWheel WheelR;
    public float stiffness = 5000.0f;
    public float AntiRollFactor = 1.0f;

    public virtual void FixedUpdate(){
        WheelCollider wheelL = WheelL.getWheelCollider();
        WheelCollider wheelR = WheelR.getWheelCollider();
        float travelL, travelR;
        bool groundedL = GetTravel(wheelL, out travelL);
        bool groundedR = GetTravel(wheelR, out travelR);
        float antiRollForce = (travelL - travelR) * stiffness * AntiRollFactor;
        if (groundedL)
            wheelL.attachedRigidbody.AddForceAtPosition(wheelL.transform.up * -antiRollForce, wheelL.transform.position);
        if (groundedR)
            wheelR.attachedRigidbody.AddForceAtPosition(wheelR.transform.up * antiRollForce, wheelR.transform.position);
    }

    // Suspension travel, 0 fully compressed and 1 fully extended, as a wheel in the air counts.
    public virtual bool GetTravel(WheelCollider wheel, out float travel){
        WheelHit hit;
        travel = 1.0f;
        if (!wheel.GetGroundHit(out hit))
            return false;
        travel = (-wheel.transform.InverseTransformPoint(hit.point).y - wheel.radius) / wheel.suspensionDistance;
        return true;
    }
}
