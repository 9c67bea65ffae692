// Example host: plays the engine's part, which is not rebuilt here. It builds a level's scene in
// code, as the scene file would, runs the frames in the engine's order and plays a short run as the
// game's input and dashboard scripts (not in the project) would.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Host
{
    /// <summary>
    /// The position of a name in this array is its level number for Application.LoadLevel, so
    /// "Menu" is 0 and "Level3" is 3.
    /// </summary>
    public static readonly string[] Levels = { "Menu", "Level1", "Level2", "Level3", "Level4", "Level5", "Level6", "Level7", "Level8", "Level9" };
    public CarControl car;
    public CarCameras cameras;
    public Collider ground;
    public Collider finish;
    /// <summary>
    /// Only behaviours added through Add are listed here, in the order they were added: the car's
    /// CarControl first, then the four wheels, both anti-roll bars, CarCameras and CamFreeView.
    /// Send reaches them in that order, and components made with AddComponent directly get no
    /// messages.
    /// </summary>
    private List<MonoBehaviour> m_behaviours = new List<MonoBehaviour>();

    public static void Main(string[] args)
    {
        // The first argument must be one of the names in Levels; any other name makes IndexOf give
        // -1, and LoadLevel then fails when it reads levels[-1].
        Host host = new Host(args.Length > 0 ? args[0] : "Level1");
        host.Begin();
        host.Play();
    }

    // the level's scene, as its scene file would hold it
    public Host(string level)
    {
        Application.levels = Levels;
        // The level is loaded before any object is made because LoadLevel clears the scene list,
        // which would drop objects made earlier from GameObject.Find.
        Application.LoadLevel(Array.IndexOf(Levels, level));
        ground = new GameObject("Ground").AddComponent<Collider>();
        GameObject body = new GameObject("Car");
        body.AddComponent<Rigidbody>().mass = 1200.0f;
        car = Add<CarControl>(body);
        car.CenterOfMass = new GameObject("CenterOfMass").transform;
        car.CenterOfMass.localPosition = new Vector3(0, -0.2f, 0.1f);
        car.ForwardWheelFriction = new CarFrictionCurve();
        car.SidewaysWheelFriction = new CarFrictionCurve();
        car.WheelFL = Wheel(body, "WheelFL", -0.8f, 1.3f);
        car.WheelFR = Wheel(body, "WheelFR", 0.8f, 1.3f);
        car.WheelRL = Wheel(body, "WheelRL", -0.8f, -1.3f);
        car.WheelRR = Wheel(body, "WheelRR", 0.8f, -1.3f);
        car.AntiRollFront = Add<CarAntiRollBar>(body);
        car.AntiRollFront.WheelL = car.WheelFL;
        car.AntiRollFront.WheelR = car.WheelFR;
        car.AntiRollRear = Add<CarAntiRollBar>(body);
        car.AntiRollRear.WheelL = car.WheelRL;
        car.AntiRollRear.WheelR = car.WheelRR;
        // This object has no behaviour and exists only so that it can be found by name.
        new GameObject("Pause");
        car.Buttons = new GameObject("Buttons");
        // GUI.Button returns true only for the style held in GUI.pressed, so Play and the tests
        // press a button by putting one of these three styles there.
        car.skin1 = new GUISkin { customStyles = new GUIStyle[] { new GUIStyle(), new GUIStyle(), new GUIStyle() } };
        car.FinishT = new Texture();    // blank placeholder for the finish picture
        GameObject line = new GameObject("FinishLine");
        // The tag is all that sets this collider apart from the ground one; in the tests, entering
        // the ground does not finish the race.
        line.tag = "Finish";
        finish = line.AddComponent<Collider>();
        cameras = Add<CarCameras>(new GameObject("Cameras"));
        cameras.showFixedCams = true;
        cameras.FixedCameras = new Camera[] { new GameObject("FixedCamera1").AddComponent<Camera>(), new GameObject("FixedCamera2").AddComponent<Camera>() };
        cameras.DriverFront = new GameObject("DriverCamera").transform;
        cameras.DriverFront.localEulerAngles = new Vector3(5, 0, 0);
        Add<CamFreeView>(cameras.DriverFront.gameObject);
    }

    /// <summary>
    /// Here x is sideways and z is forward, so these wheels give a track of 1.6 and a wheelbase of
    /// 2.6. Setting ground makes GetGroundHit report contact, and setting it to null puts the wheel
    /// in the air.
    /// </summary>
    public virtual CarWheel Wheel(GameObject body, string name, float x, float z)
    {
        GameObject wheel = new GameObject(name);
        wheel.transform.parent = body.transform;
        wheel.transform.position = new Vector3(x, 0, z);
        WheelCollider collider = wheel.AddComponent<WheelCollider>();
        collider.radius = 0.4f;
        collider.suspensionDistance = 0.2f;
        collider.ground = ground;
        return Add<CarWheel>(wheel);
    }

    public virtual T Add<T>(GameObject gameObject) where T : MonoBehaviour, new()
    {
        T behaviour = gameObject.AddComponent<T>();
        m_behaviours.Add(behaviour);
        return behaviour;
    }

    // calls the message on each enabled behaviour of an active object, as the engine does
    public virtual void Send(string message)
    {
        // GetMethod looks up a public method by name only. A behaviour is skipped when it is
        // disabled, when its object is inactive or when it has no method of that name.
        foreach (MonoBehaviour behaviour in m_behaviours)
        {
            System.Reflection.MethodInfo method = behaviour.GetType().GetMethod(message);
            if (behaviour.enabled && behaviour.gameObject.activeSelf && method != null)
                method.Invoke(behaviour, null);
        }
    }

    public virtual void Begin()
    {
        Send("OnEnable");
        Send("Start");
    }

    public virtual void Frame()
    {
        // At timeScale 0, for example on the paused result screen, physics steps stop while Update
        // and OnGUI still run, so the result buttons keep working.
        if (Time.timeScale > 0)
            Send("FixedUpdate");
        Send("Update");
        Send("OnGUI");
        // Clearing the pressed style makes a press count for one frame only.
        GUI.pressed = null;
    }

    public virtual void Run(float seconds)
    {
        // Each frame counts as one fixed step, so one second at 0.02 is about 50 frames.
        for (float t = 0; t < seconds; t += Time.fixedDeltaTime)
            Frame();
    }

    /// <summary>
    /// This is the forward part of the velocity in the car's own frame: positive going forward,
    /// negative in reverse.
    /// </summary>
    public virtual float getSpeed(){ return car.transform.InverseTransformDirection(car.rigidbody.velocity).z; }

    /// <summary>
    /// Returns the name of the first enabled fixed camera, or "chase view" when none is enabled.
    /// </summary>
    public virtual string getCamera()
    {
        foreach (Camera camera in cameras.FixedCameras)
            if (camera.enabled)
                return camera.gameObject.name;
        return "chase view";
    }

    // a run as the input script would play it, printing the dashboard after each stage
    public virtual void Play()
    {
        car.motorInput = 1;
        Stage("throttle, D", 3);
        car.steerInput = 1;
        Stage("steer right", 0.5f);
        car.steerInput = -1;
        Stage("steer left", 0.5f);
        car.steerInput = 0;
        cameras.Next();
        Stage("camera Next", 0.1f);
        car.motorInput = 0;
        car.brakeInput = 1;
        Stage("brake", 1);
        car.brakeInput = 0;
        car.handbrakeInput = 1;
        Stage("handbrake", 1);
        car.handbrakeInput = 0;
        // A gearInput of -1 selects reverse, which the dashboard shows as R.
        car.gearInput = -1;
        car.motorInput = 1;
        Stage("reverse, R", 2);
        car.motorInput = 0;
        // The trigger is called directly because the engine code here detects no collisions.
        car.OnTriggerEnter(finish);
        // The name is read now because pressing a result button loads another level and changes
        // loadedLevelName.
        string level = Application.loadedLevelName;
        // Frames keep running at timeScale 0 until the car hides its buttons; if they never go
        // inactive, this loop does not end.
        while (car.Buttons.activeSelf)
            Frame();
        Console.WriteLine("result screen shows; Next pressed");
        // Style 2 is the button that, in the tests, loads the next level number, for example 4
        // from Level3.
        GUI.pressed = car.skin1.customStyles[2];
        Frame();
        Console.WriteLine("reward {0}, flag {1} {2}, LevelCleared {3}, loading level {4} {5}", PlayerPrefs.GetFloat("Reward"), level,
            PlayerPrefs.GetInt(level), PlayerPrefs.GetInt("LevelCleared"), Application.loadedLevel, Application.loadedLevelName);
    }

    public virtual void Stage(string stage, float seconds)
    {
        Run(seconds);
        Console.WriteLine("{0,-12} gear {1} motor {2} brake {3} handbrake {4} steer L {5:F1} R {6:F1} roll limit {7:F1} speed {8:F2} camera {9}",
            stage, car.getGear(), car.getMotor(), car.getBrake(), car.getHandBrake(), car.getSteerL(), car.getSteerR(),
            car.getMaxRollAngle(), getSpeed(), getCamera());
    }
}
