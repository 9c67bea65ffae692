/*
 * Tests drive the example Host's scene through the engine classes and check the car, wheels,
 * anti-roll bars, cameras, finish and friction curve one behaviour at a time. Each test builds a
 * fresh Host, whose constructor reloads the level and clears the scene list. The class constructor
 * resets saved preferences and the time scale, because both are static and a finished race leaves
 * time stopped. Most tests start the scene with Begin so that OnEnable and Start have run before
 * any input is set; others call one step directly. Expected values are worked by hand from the
 * example's 1200 kg body, its 0.02 s step and the friction curve's peak of 1000 at slip 2.
 */
using UnityEngine;
using Xunit;

// the tests share the engine's static state (time, saved preferences, loaded level)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this reset runs before every test.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.DeleteAll();
        // A test that stops on the result screen leaves timeScale at 0, which would stop
        // FixedUpdate in the next test.
        Time.timeScale = 1;
    }

    // the example's scene, started as the engine starts it
    private static Host Begin(string level = "Level3")
    {
        Host host = new Host(level);
        host.Begin();
        return host;
    }

    /// <summary>
    /// Both values are rounded to three decimals before they are compared.
    /// </summary>
    private static void AssertNear(float expected, float actual) { Assert.Equal(expected, actual, 3); }

    [Fact]
    public void StartSetsCentreOfMassRollLimitAndOptimizedWheels()
    {
        // The scene is not begun, so scale, optimisation and friction can be changed before the
        // explicit Start.
        Host host = new Host("Level3");
        CarControl car = host.car;
        // Scale 2 doubles the centre-of-mass offset: (0, -0.2, 0.1) becomes (0, -0.4, 0.2), which
        // the next asserts expect.
        car.transform.localScale = new Vector3(2, 2, 2);
        car.optimized = true;
        car.ForwardWheelFriction.peakSlip = 3;
        car.Start();
        Vector3 centre = car.rigidbody.centerOfMass;
        AssertNear(-0.4f, centre.y);
        AssertNear(0.2f, centre.z);
        // lever arms to the front-left wheel: 0.4 x 2 sideways, (-0.4 + 0.4 + 0.1) x 2 down
        AssertNear(Mathf.Atan2(0.8f, 0.2f) * Mathf.Rad2Deg, car.getMaxRollAngle());
        // Start hands the car's own friction curve object to each wheel rather than a copy, which
        // is why the later change to peakSlip reaches WheelRR.
        Assert.Same(car.ForwardWheelFriction, car.WheelRR.ForwardWheelFriction);
        Assert.True(car.WheelRR.optimized);
        AssertNear(3, car.WheelRR.getForwardPeakSlip());
        // optimized wheels are not recalculated on their fixed steps
        car.ForwardWheelFriction.peakSlip = 4;
        car.WheelRR.FixedUpdate();
        AssertNear(3, car.WheelRR.getForwardPeakSlip());
    }

    [Theory]
    [InlineData(1, 1)]
    [InlineData(-1, -1)]
    [InlineData(0, 0)]
    public void ThrottleDrivesByGear(int gear, int direction)
    {
        Host host = Begin();
        host.car.gearInput = gear;
        host.car.motorInput = 1;
        host.Run(1);
        // Gear 0 is neutral, so the throttle gives zero motor slip and no speed.
        Assert.Equal(direction, System.Math.Sign(host.car.WheelRL.motorInput));
        Assert.Equal(direction, System.Math.Sign(host.getSpeed()));
    }

    [Theory]
    [InlineData(0.5f)]
    [InlineData(-0.5f)]
    public void SteeringGivesAckermannAnglesCappedAtSpeed(float input)
    {
        Host host = Begin();
        CarControl car = host.car;
        car.steerInput = input;
        host.Run(0.1f);
        float inner = (input > 0 ? car.WheelFR : car.WheelFL).getWheelCollider().steerAngle;
        float outer = (input > 0 ? car.WheelFL : car.WheelFR).getWheelCollider().steerAngle;
        // With input 0.5 the inner wheel turns 22.5 degrees. For the outer wheel, cot 22.5 (2.414)
        // plus 1.6/2.6 (0.615) gives 3.03, and atan(1/3.03) is about 18.3 degrees.
        AssertNear(45 * input, inner);
        // wheel track 1.6, wheelbase 2.6
        AssertNear(Mathf.Atan(1 / (Mathf.Tan((90 - 22.5f) * Mathf.Deg2Rad) + 1.6f / 2.6f)) * Mathf.Rad2Deg * input * 2, outer);

        // The doubled input (±1) would go past the cap, so the cap alone sets the angle.
        car.steerInput = input * 2;
        car.autoSteerLevel = 0.5f;
        car.rigidbody.velocity = new Vector3(0, 0, 20);
        car.FixedUpdate();
        car.Update();
        // 90 minus acos(0.2), which is 78.46, gives a cap of 11.54 degrees at 20 m/s with
        // autoSteerLevel 0.5.
        float cap = 90 - Mathf.Acos(2 / 10.0f) * Mathf.Rad2Deg;
        AssertNear(cap * input * 2, input > 0 ? car.getSteerR() : car.getSteerL());
    }

    [Fact]
    public void DragSlowsAMovingCarExceptInServiceMode()
    {
        CarControl car = Begin().car;
        car.rigidbody.velocity = new Vector3(0, 0, 10);
        car.FixedUpdate();
        // air 0.5 x 6.6 x 1.29 x 10 x 10, road 30 times its coefficient x 10, on 1200 kg for 0.02 s
        float drag = 0.5f * 6.6f * 1.29f;
        // The drag coefficient is 4.257, which gives 425.7 N of air drag and 1277.1 N of road
        // drag, 1702.8 N in all. That slows the car by 0.0284, to 9.9716.
        AssertNear(10 - (drag * 100 + 30 * drag * 10) / 1200 * 0.02f, car.rigidbody.velocity.z);
        car.serviceMode = true;
        car.rigidbody.velocity = new Vector3(0, 0, 10);
        car.FixedUpdate();
        // In service mode the drag is skipped, so the speed stays at 10.
        AssertNear(10, car.rigidbody.velocity.z);
    }

    [Fact]
    public void AntiRollLevelReachesBarsWhichPushWhenWheelsDiffer()
    {
        Host host = Begin();
        CarControl car = host.car;
        car.antiRollLevel = 0.5f;
        car.FixedUpdate();
        // The car's FixedUpdate copies antiRollLevel into both bars' AntiRollFactor.
        AssertNear(0.5f, car.AntiRollFront.AntiRollFactor);
        AssertNear(0.5f, car.AntiRollRear.AntiRollFactor);
        car.rigidbody.velocity = new Vector3();
        car.AntiRollFront.FixedUpdate();
        // Both wheels stand on the ground with the same travel, so the bar's force is zero.
        AssertNear(0, car.rigidbody.velocity.y);
        // the right wheel in the air: the compressed left one is pushed up
        car.WheelFR.getWheelCollider().ground = null;
        // The airborne right wheel counts as travel 1, and the left one has travel (0.4 - 0.4) /
        // 0.2 = 0. That gives a force of -2500, so the left wheel is pushed up by 2500 N: 2500 /
        // 1200 × 0.02 = 0.0417 m/s. The right wheel is not pushed, because it is not grounded.
        car.AntiRollFront.FixedUpdate();
        AssertNear(5000 * 0.5f / 1200 * 0.02f, car.rigidbody.velocity.y);
    }

    [Theory]
    [InlineData("Level3", 1)]
    [InlineData("Level9", 0)]
    public void FinishEndsTheRaceWithRewardOnceAndLevelFlags(string level, int levelFlag)
    {
        Host host = Begin(level);
        PlayerPrefs.SetFloat("Reward", 500);
        // Entering the ground collider must not end the race.
        host.car.OnTriggerEnter(host.ground);
        host.Frame();
        Assert.False(host.car.finished);
        host.car.OnTriggerEnter(host.finish);
        host.Run(0.1f);
        Assert.True(host.car.finished);
        Assert.Equal(1, host.car.getHandBrake());
        // A reward of 500 becomes 1500, so 1000 is added once over the five frames of the 0.1 s
        // run.
        Assert.Equal(1500, PlayerPrefs.GetFloat("Reward"));
        Assert.Equal(levelFlag, PlayerPrefs.GetInt(level));
        // level[5] - '0' turns "Level3" into 3, the level recorded as cleared.
        Assert.Equal(level[5] - '0', PlayerPrefs.GetInt("LevelCleared"));
    }

    [Theory]
    [InlineData(2, 4, 0)]
    [InlineData(1, 3, 0)]
    [InlineData(0, 0, 1)]
    public void ResultScreenPausesAndItsButtonsLoadLevels(int button, int loaded, int muted)
    {
        PlayerPrefs.SetInt("SoundOff", muted);
        PlayerPrefs.SetInt("MusicOff", muted);
        Host host = Begin();
        CarControl car = host.car;
        car.OnTriggerEnter(host.finish);
        host.Run(4.9f);
        // The result buttons are still shown 4.9 s after the finish and are hidden by 5.1 s.
        Assert.True(car.Buttons.activeSelf);
        host.Run(0.2f);
        Assert.False(car.Buttons.activeSelf);
        Assert.Null(GameObject.Find("Pause"));
        Assert.Equal(0, Time.timeScale);
        // While paused, both saved keys read 0, whatever SoundOff and MusicOff held.
        Assert.Equal(0, PlayerPrefs.GetInt("Sound"));
        Assert.Equal(0, PlayerPrefs.GetInt("Music"));
        // From Level3, button 2 loads level 4, button 1 reloads level 3 and button 0 loads level
        // 0, the menu.
        GUI.pressed = car.skin1.customStyles[button];
        host.Frame();
        Assert.Equal(loaded, Application.loadedLevel);
        Assert.Equal(1, Time.timeScale);
        Assert.True(car.Buttons.activeSelf && car.PauseT.activeSelf);
        // After the press, Sound and Music come back as 1 unless they were muted before the race.
        Assert.Equal(1 - muted, PlayerPrefs.GetInt("Sound"));
        Assert.Equal(1 - muted, PlayerPrefs.GetInt("Music"));
    }

    [Fact]
    public void DashboardReadoutsFollowTheInputs()
    {
        CarControl car = Begin().car;
        car.motorInput = 0.3f;
        car.brakeInput = 0.2f;
        car.handbrakeInput = 1;
        // The default gear shows D, 0 shows N and -1 shows R.
        Assert.Equal("D", car.getGear());
        car.gearInput = 0;
        Assert.Equal("N", car.getGear());
        car.gearInput = -1;
        Assert.Equal("R", car.getGear());
        Assert.Equal(new[] { 0.3f, 0.2f, 1 }, new[] { car.getMotor(), car.getBrake(), car.getHandBrake() });
    }

    [Fact]
    public void WheelsFollowTheCarsEnabledState()
    {
        CarControl car = Begin().car;
        CarWheel[] wheels = { car.WheelFL, car.WheelFR, car.WheelRL, car.WheelRR };
        // Disabling the car disables all four wheels, and enabling it turns them back on.
        car.OnDisable();
        Assert.All(wheels, w => Assert.False(w.enabled));
        car.OnEnable();
        Assert.All(wheels, w => Assert.True(w.enabled));
    }

    [Fact]
    public void CamerasStartOffThenNextCyclesAndUpdateFollowsShowFixedCams()
    {
        Host host = Begin();
        CarCameras cameras = host.cameras;
        // Start switches off every fixed camera and the driver's free view; the first Frame then
        // enables FixedCamera1 because showFixedCams is set.
        Assert.All(cameras.FixedCameras, c => Assert.False(c.enabled));
        Assert.False(cameras.DriverFront.GetComponent<CamFreeView>().enabled);
        AssertNear(5, cameras.getDriverViewAngles().x);
        host.Frame();
        Assert.Equal("FixedCamera1", host.getCamera());
        cameras.Next();
        Assert.Equal("FixedCamera2", host.getCamera());
        // Next cycles FixedCamera1, FixedCamera2, the chase view and back to FixedCamera1.
        cameras.Next();
        Assert.Equal("chase view", host.getCamera());
        cameras.Next();
        Assert.Equal("FixedCamera1", host.getCamera());
        cameras.showFixedCams = false;
        host.Frame();
        Assert.Equal("chase view", host.getCamera());
    }

    [Fact]
    public void CamerasStartOutOfRangeOrWithNone()
    {
        Host host = new Host("Level3");
        // Index 2 lies past the two fixed cameras, so the scene starts in the chase view and Next
        // then goes to the first camera.
        host.cameras.startupFixedCam = 2;
        host.Begin();
        host.Frame();
        Assert.Equal("chase view", host.getCamera());
        host.cameras.Next();
        Assert.Equal("FixedCamera1", host.getCamera());
        // With no fixed cameras, the test checks only that Start, Next and Frame complete without
        // an exception.
        host.cameras.FixedCameras = new Camera[0];
        host.cameras.Start();
        host.cameras.Next();
        host.Frame();
    }

    [Fact]
    public void MotorAndBrakeBalanceAndServiceMode()
    {
        CarControl car = Begin().car;
        car.motorInput = 1;
        car.brakeInput = 1;
        car.motorBalance = 0.75f;
        car.brakeBalance = 0.25f;
        car.FixedUpdate();
        // above 0.5 the front is favoured, below it the rear; at rest with motorMax 1 the motor
        // slip doubles (peak slip 2)
        Assert.Equal(new[] { 2.0f, 1, 0.5f, 1 }, new[] { car.WheelFL.motorInput, car.WheelRL.motorInput, car.WheelFL.brakeInput, car.WheelRL.brakeInput });
        // Service mode ignores both balances: every wheel gets motor slip 2 and brake input 1.
        car.serviceMode = true;
        car.FixedUpdate();
        Assert.Equal(new[] { 2.0f, 2, 1, 1 }, new[] { car.WheelFL.motorInput, car.WheelRL.motorInput, car.WheelFL.brakeInput, car.WheelRL.brakeInput });
    }

    [Fact]
    public void TractionMotorSlipBranches()
    {
        CarControl car = Begin().car;
        CarWheel wheel = car.WheelFL;
        // above the drive range: peak slip scaled by input, faded towards maxSpeed with tractionV3
        car.ApplyTraction(wheel, 0.5f, 0, 0);
        AssertNear(1, wheel.motorInput);
        car.tractionV3 = true;
        car.rigidbody.velocity = new Vector3(0, 0, 10);
        car.ApplyTraction(wheel, -0.5f, 0, 0);
        // In reverse at 10 m/s with tractionV3, the slip is -2 × 0.732 × 0.5, about -0.732.
        AssertNear(-2 * (1 - 11 / 41.0f) * 0.5f, wheel.motorInput);
        // in the drive range: the speed shortfall, at least zero, capped at peak slip
        car.motorMax = 10;
        car.rigidbody.velocity = new Vector3(0, 0, 4);
        car.ApplyTraction(wheel, 3, 0, 0);
        // At 4 m/s with input 3, the shortfall is at most zero, so the slip is 0.
        AssertNear(0, wheel.motorInput);
        car.rigidbody.velocity = new Vector3();
        car.ApplyTraction(wheel, 5, 0, 0);
        AssertNear(2, wheel.motorInput);
        car.autoMotorMax = false;
        car.ApplyTraction(wheel, 5, 0, 0);
        // Without autoMotorMax the cap at peak slip is lifted, so 5 passes through.
        AssertNear(5, wheel.motorInput);
        // no ground contact: passed through
        wheel.getWheelCollider().ground = null;
        car.ApplyTraction(wheel, 0.7f, 0, 0);
        AssertNear(0.7f, wheel.motorInput);
    }

    [Fact]
    public void TractionBrakeSlipBranches()
    {
        CarControl car = Begin().car;
        CarWheel wheel = car.WheelRL;
        car.motorInput = 1;
        car.ApplyTraction(wheel, 0, 4, 0);
        AssertNear(2, wheel.brakeInput);    // capped at the motor peak slip
        car.ApplyTraction(wheel, 0, 0, 1);
        AssertNear(5, wheel.brakeInput);    // the handbrake locks at the maximum slip
        car.autoBrakeMax = false;
        car.ApplyTraction(wheel, 0, 4, 0);
        // Without autoBrakeMax the brake input of 4 is not capped at the peak slip.
        AssertNear(4, wheel.brakeInput);
        car.motorInput = 0;
        car.ApplyTraction(wheel, 0, 0, 0);
        AssertNear(0.075f / 1.5f, wheel.brakeInput);    // rolling friction off the throttle
    }

    [Fact]
    public void WheelBrakesDriftsAndBoundsItsForce()
    {
        CarControl car = Begin().car;
        CarWheel wheel = car.WheelFL;
        Rigidbody body = car.rigidbody;
        wheel.brakeInput = 1;
        wheel.FixedUpdate();
        // A car at rest gets no brake force.
        AssertNear(0, body.velocity.magnitude);     // no brake at rest
        body.velocity = new Vector3(0, 0, 5);
        wheel.FixedUpdate();
        // Brake input 1 at 5 m/s gives 500 N, slowing the car by 0.0083.
        AssertNear(5 - 500 / 1200.0f * 0.02f, body.velocity.z);
        // sideways grip, thinned to the drift friction past the peak slip
        body.velocity = new Vector3(2, 0, 0);
        wheel.FixedUpdate();
        // A sideways slide of 2 m/s meets the 1000 N peak grip.
        AssertNear(2 - 1000 / 1200.0f * 0.02f, body.velocity.x);
        body.velocity = new Vector3(2, 0, 0);
        wheel.brakeInput = 3;
        wheel.FixedUpdate();
        // Brake input 3 takes the wheel past its peak slip, so the sideways grip drops to 350 N.
        AssertNear(2 - 350 / 1200.0f * 0.02f, body.velocity.x);
        body.velocity = new Vector3(2, 0, 0);
        wheel.staticFrictionMax = 100;
        wheel.FixedUpdate();
        // staticFrictionMax bounds the sideways force at 100 N.
        AssertNear(2 - 100 / 1200.0f * 0.02f, body.velocity.x);
    }

    [Fact]
    public void FrictionCurveRisesFallsAndStays()
    {
        CarFrictionCurve curve = new CarFrictionCurve();
        // A slip of -1 counts as 1, half the peak slip, so the grip is 1000 × 1 / 2 = 500.
        AssertNear(500, curve.Evaluate(-1));
        // A slip of 3.5 lies halfway from 2 to 5, so the grip is halfway from 1000 to 800, which
        // is 900.
        AssertNear(900, curve.Evaluate(3.5f));
        // Past maxSlip the interpolation is clamped at the end, so the grip stays at 800.
        AssertNear(800, curve.Evaluate(7));
    }
}
