/*
 * Drives a four-wheel car. Each physics step, FixedUpdate pushes the shared friction and force
 * settings to the CarWheel components, turns motor, brake and handbrake inputs into per-wheel slip
 * targets split by the front/rear balances, adds air and road drag, and sets anti-roll strength.
 * Update computes Ackermann steer angles, capped by m_steerAngleMax from the previous FixedUpdate,
 * and FixedUpdate then writes them to the front wheel colliders. Touching a trigger tagged Finish
 * sets finished; Update then stores reward and level progress in PlayerPrefs, and once a
 * five-second timer runs out OnGUI freezes time and shows next, restart and menu buttons.
 */
using UnityEngine;
using System;

[System.Serializable]
public class CarControl : MonoBehaviour
{
    public CarWheel WheelFL;
    public CarWheel WheelFR;
    public CarWheel WheelRL;
    public CarWheel WheelRR;
    public CarAntiRollBar AntiRollFront;
    public CarAntiRollBar AntiRollRear;
    public Transform CenterOfMass;

    public CarFrictionCurve ForwardWheelFriction;
    public CarFrictionCurve SidewaysWheelFriction;
    public bool optimized;

    public float steerInput;
    public float motorInput;
    public float brakeInput;
    public float handbrakeInput;
    public int gearInput = 1;

    public float steerMax = 45.0f;
    public float motorMax = 1.0f;
    public float brakeMax = 1.0f;

    public float autoSteerLevel = 1.0f;
    public bool autoMotorMax = true;
    public bool autoBrakeMax = true;

    public float antiRollLevel = 1.0f;
    public float motorPerformancePeak = 5.0f;
    public float motorForceFactor = 1.0f;
    public float motorBalance = 0.5f;   // 0.0f=> all on rear, 1.0f=> all on front
    public float brakeForceFactor = 1.5f;
    public float brakeBalance = 0.5f;   // 0.0f=> all on rear, 1.0f=> all on front
    public float sidewaysDriftFriction = 0.35f;
    public float staticFrictionMax = 1500.0f;
    public float frontSidewaysGrip = 1.0f;
    public float rearSidewaysGrip = 1.0f;
    
    public bool  serviceMode;
    public float airDrag = 6.6f;
    public float frictionDrag = 30.0f;
    public float rollingFrictionSlip = 0.075f;
    public bool tractionV3 = false;
    public float maxSpeed = 40.0f;
    /// <summary>
    /// Signed motor and brake slip targets from the current input, recomputed every FixedUpdate
    /// before being split between the axles.
    /// </summary>
    private float m_motorSlip;
    private float m_brakeSlip;
    private float m_frontMotorSlip;
    private float m_frontBrakeSlip;
    private float m_rearMotorSlip;
    private float m_rearBrakeSlip;
    /// <summary>
    /// Steer angles in degrees, set by CalculateSteerAngles in Update and applied to the front
    /// colliders in FixedUpdate.
    /// </summary>
    private float m_steerL;
    private float m_steerR;
    /// <summary>
    /// Steer cap in degrees, set in FixedUpdate. It is 0 until the first physics step, so steering
    /// input before then gives no angle.
    /// </summary>
    private float m_steerAngleMax;
    /// <summary>
    /// Start replaces this with the tipping angle computed from the centre of mass and the
    /// front-left wheel geometry.
    /// </summary>
    private float m_maxRollAngle = 45.0f;   // read from code
	public virtual string getGear(){ if (gearInput > 0) return "D"; else if (gearInput < 0) return "R"; else return "N"; }
	public virtual float getMotor(){ return motorInput; }
	public virtual float getBrake(){ return brakeInput; }
	public virtual float getHandBrake(){ return handbrakeInput;	}
	public virtual float getSteerL(){ return m_steerL; }
	public virtual float getSteerR(){ return m_steerR; }
	public virtual float getMaxRollAngle(){	return m_maxRollAngle; }

    public virtual void  OnEnable(){
        // call this method (or Awake) if the wheel and / or its collider objects created at runtime
        ApplyEnabled(WheelFL, true);
        ApplyEnabled(WheelFR, true);
        ApplyEnabled(WheelRL, true);
        ApplyEnabled(WheelRR, true);
    }

    public virtual void  OnDisable(){
        ApplyEnabled(WheelFL, false);
        ApplyEnabled(WheelFR, false);
        ApplyEnabled(WheelRL, false);
        ApplyEnabled(WheelRR, false);
    }

    public bool finished;
    public GUISkin skin1;
    public Texture FinishT;
    public float timer=5;
    /// <summary>
    /// Makes sure the 1000 reward is added only once for this component instance, even though
    /// Update runs the finished branch every frame.
    /// </summary>
    private bool GetReward = true;

	public virtual void Start(){
        PauseT = GameObject.Find("Pause");
        // Restores normal time, since the finish screen in OnGUI sets timeScale to 0.
        Time.timeScale = 1;
        // apply static parameters
        if (CenterOfMass)
            rigidbody.centerOfMass = new Vector3(CenterOfMass.localPosition.x * transform.localScale.x, // single common scale
                                                 CenterOfMass.localPosition.y * transform.localScale.y,
                                                 CenterOfMass.localPosition.z * transform.localScale.z);

        // get correction parameters for anit rolls and rollover effects
        WheelCollider FrontLeftWheel = WheelFL.GetComponent<WheelCollider>();
        // Offset from the front-left wheel to the centre of mass in local space. The rollover
        // angle below compares its sideways distance with its height plus wheel radius and half
        // the suspension travel. Example: side 0.8 and height 0.8 give atan2 = 45 degrees.
        Vector3 localTarget = rigidbody.centerOfMass - transform.InverseTransformPoint(FrontLeftWheel.transform.position);
        float heightDistance = Mathf.Abs((localTarget.y+FrontLeftWheel.radius+(FrontLeftWheel.suspensionDistance/2)) * transform.localScale.y);
        float sideDistance = Mathf.Abs(localTarget.x * transform.localScale.x);        
        m_maxRollAngle = Mathf.Atan2(sideDistance,heightDistance)*Mathf.Rad2Deg;
                
        rigidbody.maxAngularVelocity = 10.0f;               // prevents "spinners"
        rigidbody.useConeFriction = false;                  // see NVIDIA PhysX documentation 

        // apply fast coded forces if desired
        if (optimized)
        {
            // With optimized set, each wheel receives the shared settings here before
            // RecalculateStuff runs on it.
            ApplyCommonParameters(WheelFL);
            ApplyCommonParameters(WheelFR);
            ApplyCommonParameters(WheelRL);
            ApplyCommonParameters(WheelRR);
            
			WheelFL.RecalculateStuff();
            WheelFR.RecalculateStuff();
            WheelRL.RecalculateStuff();
            WheelRR.RecalculateStuff();
        }
    }
    
	public virtual void FixedUpdate(){
        
        // apply static parameters
        ApplyCommonParameters(WheelFL);
        ApplyCommonParameters(WheelFR);
        ApplyCommonParameters(WheelRL);
        ApplyCommonParameters(WheelRR);

        // Front and rear axles get separate sideways grip factors. The common parameters above are
        // re-sent every step, so changes to these fields take effect while running.
        ApplyFrontParameters(WheelFL);
        ApplyFrontParameters(WheelFR);
        ApplyRearParameters(WheelRL);
        ApplyRearParameters(WheelRR);
        
        // update input values
        m_motorSlip = motorInput * motorMax;
        m_brakeSlip = brakeInput * brakeMax;
        // Neutral (0) removes drive and reverse gears flip its sign; brake slip is unaffected by
        // gear.
        if (gearInput == 0)
            m_motorSlip = 0.0f;
        else
        if (gearInput < 0)
            m_motorSlip = -m_motorSlip;
        
        // Service mode gives both axles full slip. Otherwise the axle the balance favours keeps
        // full slip and the other is scaled down. Example: motorBalance 0.75 gives front 1.0 and
        // rear 1.0 * 0.25 * 2 = 0.5 of the slip; 0.5 gives both full.
        if (serviceMode)
        {
            m_frontMotorSlip = m_motorSlip;
            m_rearMotorSlip = m_motorSlip;
        }
        else
        if (motorBalance >= 0.5f)
        {
            m_frontMotorSlip = m_motorSlip;
            m_rearMotorSlip = m_motorSlip * (1.0f - motorBalance) * 2.0f;
        }
        else
        {
            m_frontMotorSlip = m_motorSlip * motorBalance * 2.0f;
            m_rearMotorSlip = m_motorSlip;
        }
        
        // Brake slip is split by brakeBalance the same way, e.g. 0.25 gives front 0.5 and rear
        // full.
        if (serviceMode)
        {
            m_frontBrakeSlip = m_brakeSlip;
            m_rearBrakeSlip = m_brakeSlip;
        }
        else
        if (brakeBalance >= 0.5f)
        {
            m_frontBrakeSlip = m_brakeSlip;
            m_rearBrakeSlip = m_brakeSlip * (1.0f - brakeBalance) * 2.0f;
        }
        else
        {
            m_frontBrakeSlip = m_brakeSlip * brakeBalance * 2.0f;
            m_rearBrakeSlip = m_brakeSlip;
        }
    
        // Only the rear wheels receive the handbrake.
        ApplyTraction(WheelFL, m_frontMotorSlip, m_frontBrakeSlip, 0.0f);
        ApplyTraction(WheelFR, m_frontMotorSlip, m_frontBrakeSlip, 0.0f);
        ApplyTraction(WheelRL, m_rearMotorSlip, m_rearBrakeSlip, handbrakeInput);
        ApplyTraction(WheelRR, m_rearMotorSlip, m_rearBrakeSlip, handbrakeInput);
        
        // Limits steering at speed. When forward speed times autoSteerLevel exceeds the front
        // wheel's sideways peak slip, the cap becomes 90 minus acos(limit/speed) degrees. Example:
        // limit 2 and speed 4 give acos(0.5) = 60, so at most 30 degrees; at or below the limit
        // the cap is steerMax.
        if (autoSteerLevel > 0.0f)
        {
            float frontSideLimit = WheelFL.getSidewaysPeakSlip();
            float frontSideSpeed = Mathf.Abs(transform.InverseTransformDirection(rigidbody.velocity).z * autoSteerLevel);
            if (frontSideSpeed > frontSideLimit)
                m_steerAngleMax = 90.0f - Mathf.Acos(frontSideLimit / frontSideSpeed)*Mathf.Rad2Deg;
            else
                m_steerAngleMax = steerMax;
        }
        else
            m_steerAngleMax = steerMax;
      
        // Applies the angles CalculateSteerAngles computed in Update; the rear colliders are not
        // steered.
        WheelFL.getWheelCollider().steerAngle = m_steerL;
        WheelFR.getWheelCollider().steerAngle = m_steerR;
           
        if (!serviceMode)
        {			// calculate overall friction on surface (air drag and road drag)
            // Air drag grows with speed squared and road drag grows linearly. Example with the
            // defaults: coefficient 0.5 * 6.6 * 1.29 = 4.257 and road factor 30 * 4.257 = 127.71,
            // so at 10 units per second the force magnitude is 425.7 + 1277.1.
            float dragCoefficient = 0.5f * airDrag * 1.29f;
            float dragSurface = frictionDrag * dragCoefficient;
            Vector3 dragAir = -dragCoefficient * rigidbody.velocity * rigidbody.velocity.magnitude;
            Vector3 dragRoad = -dragSurface * rigidbody.velocity;
            
            rigidbody.AddForce(dragAir + dragRoad);             
        }
                
        // apply anti rolls
        if (AntiRollFront)
            AntiRollFront.AntiRollFactor = antiRollLevel;
        if (AntiRollRear)
            AntiRollRear.AntiRollFactor = antiRollLevel;
    }

	public virtual void Update(){
        // Runs every frame so steering follows input between physics steps, using the cap from the
        // last FixedUpdate.
        CalculateSteerAngles();
        if (finished)
        {
            // Holds the handbrake while finished. The timer counts down from 5, and OnGUI shows
            // the finish screen once it drops below 0.
            handbrakeInput = 1;
            timer -= Time.deltaTime;
            if (GetReward)
            {
                if (PlayerPrefs.HasKey("Reward"))
                    PlayerPrefs.SetFloat("Reward", PlayerPrefs.GetFloat("Reward") + 1000);
                else
                    PlayerPrefs.SetFloat("Reward", 1000.0f);
                GetReward = false;
            }
            // Progress keys are rewritten every frame while finished, chosen by the loaded scene's
            // name.
            if (Application.loadedLevelName == "Level1")
                {PlayerPrefs.SetInt("Level1",1);PlayerPrefs.SetInt("LevelCleared",1);}
            else if (Application.loadedLevelName == "Level2")
                {PlayerPrefs.SetInt("Level2",1);PlayerPrefs.SetInt("LevelCleared",2);}
            else if (Application.loadedLevelName == "Level3")
                {PlayerPrefs.SetInt("Level3",1);PlayerPrefs.SetInt("LevelCleared",3);}
            else if (Application.loadedLevelName == "Level4")
                {PlayerPrefs.SetInt("Level4",1);PlayerPrefs.SetInt("LevelCleared",4);}
            else if (Application.loadedLevelName == "Level5")
                {PlayerPrefs.SetInt("Level5",1);PlayerPrefs.SetInt("LevelCleared",5);}
            else if (Application.loadedLevelName == "Level6")
                {PlayerPrefs.SetInt("Level6",1);PlayerPrefs.SetInt("LevelCleared",6);}
            else if (Application.loadedLevelName == "Level7")
                {PlayerPrefs.SetInt("Level7",1);PlayerPrefs.SetInt("LevelCleared",7);}
            else if (Application.loadedLevelName == "Level8")
                {PlayerPrefs.SetInt("Level8",1);PlayerPrefs.SetInt("LevelCleared",8);}
            else if (Application.loadedLevelName == "Level9")
                PlayerPrefs.SetInt("LevelCleared",9);
        }
    }
    
    /// <summary>
    /// Null-tolerant toggle, so an empty wheel slot does not stop the others being enabled or
    /// disabled.
    /// </summary>
    public virtual void ApplyEnabled(CarWheel Wheel, bool enable){
        if (Wheel != null)
            Wheel.enabled = enable;
    }
    /// <summary>
    /// Copies the car-wide friction curves, force factors and mode flags onto one wheel. Unlike
    /// ApplyEnabled, it expects a non-null wheel.
    /// </summary>
    public virtual void ApplyCommonParameters(CarWheel Wheel){
        // generic parameters
        Wheel.ForwardWheelFriction = ForwardWheelFriction;
        Wheel.SidewaysWheelFriction = SidewaysWheelFriction;
        Wheel.brakeForceFactor = brakeForceFactor;
        Wheel.motorForceFactor = motorForceFactor;
        Wheel.performancePeak = motorPerformancePeak;
        Wheel.sidewaysDriftFriction = sidewaysDriftFriction;
        Wheel.staticFrictionMax = staticFrictionMax;
        // internals        
        Wheel.serviceMode = serviceMode;
        Wheel.optimized = optimized;
    }
    
    public virtual void ApplyFrontParameters(CarWheel Wheel){
        Wheel.sidewaysForceFactor = frontSidewaysGrip;
    }
    
    public virtual void ApplyRearParameters(CarWheel Wheel){
        Wheel.sidewaysForceFactor = rearSidewaysGrip;
    }
    
    /// <summary>
    /// Converts a requested slip into what the wheel can use, based on the ground speed along the
    /// steered wheel direction relative to any rigidbody it stands on. Brake slip is capped, then
    /// raised by handbrake and rolling friction, and both results are written to the wheel. When
    /// the wheel is airborne, motor slip passes through unchanged.
    /// </summary>
    public virtual void ApplyTraction(CarWheel Wheel, float motorSlip, float brakeSlip, float handBrakeInput){
        float maxMotorSlip = Wheel.getForwardPeakSlip();    // peak motor fwd slip
        float maxBrakeSlip = Wheel.getForwardMaxSlip();     // max brake fwd slip
        WheelHit wheelHit;
        float reqMotorSlip = 0.0f;
        float motorSlipAbs = Mathf.Abs(motorSlip);
       
        if (Wheel.getWheelCollider().GetGroundHit(out wheelHit))
        {
            //Quaternion to invert steer model
            Quaternion spinWheelSteer = Quaternion.AngleAxis(Wheel.getWheelCollider().steerAngle, Wheel.transform.up);
            
            //Util Vector to hold Wheel Forward Vector
            Vector3 spinWheelFwdVec = spinWheelSteer * Wheel.transform.forward;
            
            //Velocity of Car at Contact Point of Wheel
            Vector3 wheelVelocity = rigidbody.GetPointVelocity(wheelHit.point);
            
            //In case of touching another RigidBody, Eg: Other Car
            if (wheelHit.collider.attachedRigidbody)
                wheelVelocity -= wheelHit.collider.attachedRigidbody.GetPointVelocity(wheelHit.point);
            
            //Speed of the wheel along its forward direction
            float rotationSpeed =  Mathf.Abs(Vector3.Dot(wheelVelocity, spinWheelFwdVec));
            
            // Near or above motorMax, slip is set to the peak (or, with tractionV3, fades to 0 at
            // maxSpeed) and scaled by input. Example: with peak 0.5, motorMax 1 and maxSpeed 40, a
            // speed of 20.25 gives InverseLerp 0.5, so tractionSlip is 0.25.
            if (rotationSpeed + maxMotorSlip > motorMax)
            {
                float tractionSlip;
                if (tractionV3)
                    tractionSlip = Mathf.Lerp(maxMotorSlip, 0, Mathf.InverseLerp(motorMax - maxMotorSlip, maxSpeed, rotationSpeed));
                else
                    tractionSlip = maxMotorSlip;
                reqMotorSlip = tractionSlip * motorSlipAbs / motorMax;
            }
            else
            {
                // At low speed the wheel is asked for the gap between input and ground speed.
                // Input 1 at speed 0.3 gives 0.7, cut to a peak of 0.5 when autoMotorMax is set; a
                // wheel already faster than the input gets 0.
                reqMotorSlip = motorSlipAbs - rotationSpeed;
                if (reqMotorSlip < 0)
                    reqMotorSlip = 0;
                else
                if (autoMotorMax && (reqMotorSlip > maxMotorSlip))
                    reqMotorSlip = maxMotorSlip;
            }
            
            // Restores the sign of the request so reverse drive keeps its direction.
            if (motorSlip >= 0)
                motorSlip = reqMotorSlip;                
            else
                motorSlip = -reqMotorSlip;              
        }
        
        if (autoBrakeMax)
        {
            // The brake cap uses the motor peak slip rather than maxBrakeSlip, so the handbrake
            // step after it can still go higher.
            if (brakeSlip > maxMotorSlip)
                brakeSlip = maxMotorSlip;
        }
        
        // apply rolling friction - use brake setting which is a little larger y default
        brakeSlip = Mathf.Max(brakeSlip, handBrakeInput * maxBrakeSlip);
        // With no throttle, a small constant is added as rolling resistance; the defaults give
        // 0.075 / 1.5 = 0.05.
        if (motorInput == 0)
            brakeSlip += rollingFrictionSlip / brakeForceFactor;
        
        // apply resultant wheel forces
        Wheel.motorInput = motorSlip;
        Wheel.brakeInput = brakeSlip;
    }

    public virtual void CalculateSteerAngles(){
        // sample way to calc turn angles
        float track = (WheelFL.transform.position - WheelFR.transform.position).magnitude;
        float wheelBase = (WheelFR.transform.position - WheelRR.transform.position).magnitude;
        if (steerInput > 0)
        {
            m_steerR = steerMax * steerInput;
            // The inner (right) wheel is clamped to m_steerAngleMax before the outer angle is
            // derived from it.
            if (m_steerR > m_steerAngleMax)
                m_steerR = m_steerAngleMax;
            // Ackermann steering: the outer wheel turns less than the inner one. E.g. inner 45
            // with track/wheelBase 0.5 gives atan(1/1.5), about 33.7 degrees.
            m_steerL = Mathf.Rad2Deg *Mathf.Atan(1 / (Mathf.Tan((90 - m_steerR) * Mathf.Deg2Rad) + (track / wheelBase)));       
        }
        else
        if (steerInput < 0)
        {
            // Mirror of the right turn: the left wheel is the inner one and the angles are
            // negative.
            m_steerL = steerMax * steerInput;
            if (m_steerL < -m_steerAngleMax)
                m_steerL = -m_steerAngleMax;
            m_steerR = -Mathf.Rad2Deg *Mathf.Atan(1 / (Mathf.Tan((90 + m_steerL) * Mathf.Deg2Rad) + (track / wheelBase)));
        }
        else
        {
            m_steerL = 0;
            m_steerR = 0;
        }
    }


    /// <summary>
    /// Only a trigger tagged Finish ends the run; the flag stays set until a finish-screen button
    /// clears it.
    /// </summary>
    public virtual void OnTriggerEnter(Collider box){
        if (box.tag == "Finish")
        {
            finished = true;
            Debug.Log("Finished" + finished);

        }

    }

    public GameObject Buttons;
    public GameObject PauseT;
    public bool LevelClearAd = true;
    public virtual void OnGUI()
    {

        GUI.skin = skin1;
        // Requires skin1 to have at least three custom styles. Each button restores Sound and
        // Music unless SoundOff or MusicOff is set, resets timer and finished, and loads the next
        // scene index, the same scene, or scene 0.
        if (timer < 0)
        {
            if (LevelClearAd)
            {
                // LevelClear is written once per component instance while the screen is shown.
                PlayerPrefs.SetInt("LevelClear",1);
                LevelClearAd = false;
            }
            // Sound and Music are set to 0 while the finish screen is up.
            PlayerPrefs.SetInt("Sound", 0);
            PlayerPrefs.SetInt("Music", 0);
            Buttons.SetActive(false);
            PauseT.SetActive(false);
            GUI.DrawTexture(new Rect(Screen.width * 0.15f, Screen.height * 0.15f, Screen.width * 0.7f, Screen.height * 0.6f), FinishT);
            Time.timeScale = 0;
            if (GUI.Button(new Rect(Screen.width * 0.62f, Screen.height * 0.64f, Screen.width * 0.215f, Screen.height * 0.08f), string.Empty, skin1.customStyles[2]))
            {
                if (PlayerPrefs.GetInt("SoundOff") == 0)
                    PlayerPrefs.SetInt("Sound", 1);
                if (PlayerPrefs.GetInt("MusicOff") == 0)
                    PlayerPrefs.SetInt("Music", 1);
                Buttons.SetActive(true);
                Time.timeScale = 1;
                timer = 5;
                finished = false;
                PauseT.SetActive(true);
                Load();
                Application.LoadLevel(Application.loadedLevel + 1);
            }
            if (GUI.Button(new Rect(Screen.width * 0.17f, Screen.height * 0.64f, Screen.width * 0.215f, Screen.height * 0.08f), string.Empty, skin1.customStyles[1]))
            {
                if (PlayerPrefs.GetInt("SoundOff") == 0)
                    PlayerPrefs.SetInt("Sound", 1);
                if (PlayerPrefs.GetInt("MusicOff") == 0)
                    PlayerPrefs.SetInt("Music", 1);
                Buttons.SetActive(true);
                Time.timeScale = 1;
                timer = 5;
                finished = false;
                PauseT.SetActive(true);
                Load();
                Application.LoadLevel(Application.loadedLevel);
            }
            if (GUI.Button(new Rect(Screen.width * 0.395f, Screen.height * 0.64f, Screen.width * 0.215f, Screen.height * 0.08f), string.Empty, skin1.customStyles[0]))
            {
                if (PlayerPrefs.GetInt("SoundOff") == 0)
                    PlayerPrefs.SetInt("Sound", 1);
                if (PlayerPrefs.GetInt("MusicOff") == 0)
                    PlayerPrefs.SetInt("Music", 1);
                Buttons.SetActive(true);
                PauseT.SetActive(true);
                timer = 5;
                Load();
                Application.LoadLevel(0);
                Time.timeScale = 1;
                finished = false;
            }
        }


    }
    /// <summary>
    /// Starts the handheld device's large-style activity indicator before a scene load and returns
    /// a zero-second wait.
    /// </summary>
    public virtual WaitForSeconds Load()
    {
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
        Handheld.StartActivityIndicator();
        return new WaitForSeconds(0);

    }
}
