/*
 * Each physics step, a grounded wheel turns motorInput and brakeInput, read as slip values, into a
 * force through the forward curve, and its sideways speed into side grip through the sideways
 * curve. The combined force is capped at staticFrictionMax and applied to the body at the contact
 * point. The cached slip limits come from RecalculateStuff, at Start and on each step unless
 * optimized is set.
 */
using UnityEngine;

/// <summary>
/// A wheel of the car, on a WheelCollider's object: turns the motor and brake slip that CarControl
/// hands it into tyre forces on the car's body at the contact point.
/// </summary>
[System.Serializable]
public class CarWheel : MonoBehaviour
{
    public CarFrictionCurve ForwardWheelFriction = new CarFrictionCurve();
    public CarFrictionCurve SidewaysWheelFriction = new CarFrictionCurve();
    public float motorInput;
    public float brakeInput;
    public float motorForceFactor = 1.0f;
    public float brakeForceFactor = 1.0f;
    public float sidewaysForceFactor = 1.0f;
    public float performancePeak = 5.0f;
    public float sidewaysDriftFriction = 0.35f;
    public float staticFrictionMax = 1500.0f;
    public bool serviceMode;
    public bool optimized;
    /// <summary>
    /// Copies of the curves' slips; m_forwardPeakSlip is the braking threshold for drift below.
    /// </summary>
    private float m_forwardPeakSlip;
    private float m_forwardMaxSlip;
    private float m_sidewaysPeakSlip;
    public virtual WheelCollider getWheelCollider(){ return GetComponent<WheelCollider>(); }
    public virtual float getForwardPeakSlip(){ return m_forwardPeakSlip; }
    public virtual float getForwardMaxSlip(){ return m_forwardMaxSlip; }
    public virtual float getSidewaysPeakSlip(){ return m_sidewaysPeakSlip; }

    public virtual void Start(){
        RecalculateStuff();
    }

    public virtual void RecalculateStuff(){
        m_forwardPeakSlip = ForwardWheelFriction.peakSlip;
        m_forwardMaxSlip = ForwardWheelFriction.maxSlip;
        m_sidewaysPeakSlip = SidewaysWheelFriction.peakSlip;
    }

    public virtual void FixedUpdate(){
        // With optimized set, curve edits made after Start take effect only once RecalculateStuff
        // is called.
        if (!optimized)
            RecalculateStuff();
        WheelCollider wheelCollider = getWheelCollider();
        WheelHit wheelHit;
        // A wheel in the air applies no force.
        if (!wheelCollider.GetGroundHit(out wheelHit))
            return;
        Rigidbody body = wheelCollider.attachedRigidbody;
        // Turning the wheel's axes by the steer angle makes forward and sideways follow the
        // steered tyre.
        Quaternion spinWheelSteer = Quaternion.AngleAxis(wheelCollider.steerAngle, transform.up);
        Vector3 forward = spinWheelSteer * transform.forward;
        Vector3 sideways = spinWheelSteer * transform.right;
        Vector3 wheelVelocity = body.GetPointVelocity(wheelHit.point);
        float forwardSpeed = Vector3.Dot(wheelVelocity, forward);
        float sidewaysSpeed = Vector3.Dot(wheelVelocity, sideways);

        // motor force, thinned above the performance peak speed
        float forwardForce = ForwardWheelFriction.Evaluate(motorInput) * motorForceFactor * Mathf.Sign(motorInput);
        // With performancePeak 5 and forwardSpeed 10, the motor force is halved.
        if (Mathf.Abs(forwardSpeed) > performancePeak)
            forwardForce *= performancePeak / Mathf.Abs(forwardSpeed);
        // brake force against the rolling direction
        if (forwardSpeed != 0)
            forwardForce -= ForwardWheelFriction.Evaluate(brakeInput) * brakeForceFactor * Mathf.Sign(forwardSpeed);
        // side grip against the sideways speed; a wheel braked past the peak slip drifts
        float sidewaysForce = -SidewaysWheelFriction.Evaluate(sidewaysSpeed) * sidewaysForceFactor * Mathf.Sign(sidewaysSpeed);
        // With default curves, brakeInput above 2 cuts side grip to 0.35 of itself.
        if (brakeInput > m_forwardPeakSlip)
            sidewaysForce *= sidewaysDriftFriction;

        Vector3 force = forward * forwardForce + sideways * sidewaysForce;
        // A 2000 force against a 1500 cap is scaled by 0.75, keeping its direction.
        if (force.magnitude > staticFrictionMax)
            force = force * (staticFrictionMax / force.magnitude);
        body.AddForceAtPosition(force, wheelHit.point);
    }
}
