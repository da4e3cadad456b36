/*
 * Builds the car scene, holds keys or axes through Input and steps the engine loop in 0.02 s
 * frames, then reads back what the car scripts wrote: WheelCollider values on the simple Car,
 * WheelController values on CarController's axles. Further tests check the wheel meshes' spin,
 * steering that narrows with speed, the bumpers, righting the car, the follow and map cameras and
 * CameraShake's decay. Every test calls EngineLoop.Reset first.
 */
using System;
using Example;
using UnityEngine;
using Xunit;

// Car (with WheelColliders) and CarController (with WheelController axles), driven in the car scene.
public class CarTests
{
    /// <summary>
    /// The expected torques below assume the default 0.02 s step.
    /// </summary>
    static void Frames(int n, float deltaTime = 0.02f)
    {
        for (int i = 0; i < n; i++)
        {
            EngineLoop.Frame(deltaTime);
        }
    }

    static void Near(double expected, double actual)
    {
        Assert.True(Math.Abs(expected - actual) < 1e-3, "expected " + expected + ", got " + actual);
    }

    static void NearDegrees(double expected, double actual)
    {
        Assert.True(Math.Abs(expected - actual) < 0.1, "expected " + expected + "°, got " + actual);
    }

    /// <summary>
    /// Wraps the difference into -180 to 180 so 359.995 against 0 counts as -0.005: (359.995 + 540)
    /// % 360 = 179.995, minus 180; the added 540 keeps C#'s signed remainder positive.
    /// </summary>
    static void NearAngle(double expected, double actual)
    {
        double d = ((actual - expected) % 360.0 + 540.0) % 360.0 - 180.0;
        Assert.True(Math.Abs(d) < 1e-2, "expected angle " + expected + ", got " + actual);
    }

    /// <summary>
    /// Index 0 and 1 are the front wheels, 2 and 3 the rear ones, as the assertions below rely on.
    /// </summary>
    static WheelCollider Wheel(int i)
    {
        return CarScene.Car.wheels[i].GetComponent<WheelCollider>();
    }

    /// <summary>
    /// Axle 0 is the steering front axle, axle 1 the driven rear one.
    /// </summary>
    static WheelController Axle(int axle, bool left)
    {
        AxleInfo a = CarScene.Controller.axleInfos[axle];
        return left ? a.leftWheel : a.rightWheel;
    }

    [Fact]
    public void ForwardSteerAndBrakeKeysSetTheSimpleCarsWheels()
    {
        EngineLoop.Reset();
        CarScene.Build();
        Input.SetKey(KeyCode.UpArrow, true);
        Input.SetKey(KeyCode.RightArrow, true);
        Frames(3);
        // The centre of mass is the CentreOfMass child's point in the car's own space.
        Vector3 centre = CarScene.Car.GetComponent<Rigidbody>().centerOfMass;
        Near(-0.2, centre.y);
        Near(0.1, centre.z);
        // Rear wheels are powered (5000 × the 0.02 step), front wheels steer (maxTurn 30).
        Near(100, Wheel(2).motorTorque);
        Near(100, Wheel(3).motorTorque);
        Near(0, Wheel(0).motorTorque);
        Near(30, Wheel(0).steerAngle);
        Near(30, Wheel(1).steerAngle);
        Near(0, Wheel(2).steerAngle);
        Near(0, Wheel(0).brakeTorque);

        // Space brakes all four wheels with 120 and cuts the motor torque even with UpArrow still
        // held.
        Input.SetKey(KeyCode.Space, true);
        Frames(1);
        for (int i = 0; i < 4; i++)
        {
            Near(120, Wheel(i).brakeTorque);
        }
        Near(0, Wheel(2).motorTorque);

        Input.SetKey(KeyCode.Space, false);
        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.RightArrow, false);
        // S alone reverses: -100 on the rear wheels, no brake, steering back to 0.
        Input.SetKey(KeyCode.S, true);
        Frames(1);
        Near(0, Wheel(0).brakeTorque);
        Near(-100, Wheel(3).motorTorque);
        Near(0, Wheel(1).steerAngle);
    }

    [Fact]
    public void ForwardSteerAndBrakeKeysSetTheControllerCarsWheels()
    {
        EngineLoop.Reset();
        CarScene.Build();
        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.A, true);
        Frames(3);
        // Rear axle has the motor, front axle steers; standing still gives the full 42° lock.
        Near(1000, Axle(1, true).motorTorque);
        Near(1000, Axle(1, false).motorTorque);
        Near(0, Axle(0, true).motorTorque);
        // A steers left, so the lock is negative.
        Near(-42, Axle(0, true).steerAngle);
        Near(-42, Axle(0, false).steerAngle);
        Near(0, Axle(1, true).steerAngle);
        // Without the brake key each wheel still carries the constant brake of 20.
        Near(20, Axle(0, true).brakeTorque);
        // Spring and damper values reach the axles from the controller's settings, as the
        // inspector test below shows by changing them.
        Near(34000, Axle(1, false).springForce);
        Near(1100, Axle(1, false).damperUnitBumpForce);
        Near(1100, Axle(1, false).damperUnitReboundForce);

        // Brake and throttle apply together; the constant 20 is added once per step, not accumulated.
        Input.SetKey(KeyCode.Space, true);
        Frames(3);
        Near(1020, Axle(0, true).brakeTorque);
        Near(1020, Axle(1, false).brakeTorque);
        Near(1000, Axle(1, true).motorTorque);

        Input.SetKey(KeyCode.Space, false);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.A, false);
        Frames(1);
        // Once Space is released the brake falls back to the constant 20.
        Near(20, Axle(1, true).brakeTorque);
        Near(0, Axle(1, true).motorTorque);
        Near(0, Axle(0, false).steerAngle);
    }

    [Fact]
    public void SimpleCar_SteeredWheelsKeepTheirAxleAtTheSteerAngleWhileSpinning()
    {
        EngineLoop.Reset();
        CarScene.Build();
        Input.SetKey(KeyCode.LeftArrow, true);
        // The rpm is set directly; the mesh's spin is derived from it.
        Wheel(0).rpm = 200f;
        Transform front = CarScene.Car.wheels[0];
        // The steered axle: the car's -x axis turned by the -30° left lock.
        Vector3 axle = Quaternion.Euler(0f, -30f, 0f) * new Vector3(-1f, 0f, 0f);
        Vector3 last = front.localRotation * Vector3.forward;
        for (int i = 0; i < 20; i++)
        {
            Frames(1);
            // The mesh's own y axis is its axle: it points along the steered axle, and each step the
            // wheel turns 200 / 60 × 360 × 0.02 = 24° about it, through every quarter of the turn.
            NearDegrees(0, Vector3.Angle(axle, front.localRotation * Vector3.up));
            Vector3 now = front.localRotation * Vector3.forward;
            if (i > 0)
            {
                NearDegrees(24, Vector3.Angle(last, now));
            }
            last = now;
        }
        // A rear wheel does not steer, so its yaw stays 0.
        NearAngle(0, CarScene.Car.wheels[2].localEulerAngles.y);
    }

    [Fact]
    public void Controller_SteeringNarrowsWithSpeedAndTheLeadingBumperIsOn()
    {
        EngineLoop.Reset();
        CarScene.Build();
        CarController car = CarScene.Controller;
        Rigidbody rb = car.GetComponent<Rigidbody>();
        Input.SetAxis("Horizontal", 1f);
        Frames(1);
        // At a standstill neither bumper is on.
        Assert.False(car.frontBumper.isEnabled);
        Assert.False(car.rearBumper.isEnabled);

        rb.velocity = new Vector3(0f, 0f, 20f);
        Frames(1);
        // At 20 m/s forward the lock narrows from 42° to 17.5° and the leading front bumper turns
        // on.
        Near(17.5, Axle(0, true).steerAngle);
        Assert.True(car.frontBumper.isEnabled);
        Assert.False(car.rearBumper.isEnabled);

        rb.velocity = new Vector3(0f, 0f, -20f);
        Frames(1);
        // Reversing at the same speed gives the same narrowed lock with the rear bumper on.
        Near(17.5, Axle(0, false).steerAngle);
        Assert.False(car.frontBumper.isEnabled);
        Assert.True(car.rearBumper.isEnabled);

        // Direction of travel is along the car's own forward axis.
        car.transform.eulerAngles = new Vector3(0f, 90f, 0f);
        rb.velocity = new Vector3(20f, 0f, 0f);
        Frames(1);
        Assert.True(car.frontBumper.isEnabled);
        // With the car turned 90°, travel along world x is forward and speed reads 20.
        Near(20, car.speed);
    }

    [Fact]
    public void Controller_FRightsTheCarKeepingPitchAndYaw()
    {
        EngineLoop.Reset();
        CarScene.Build();
        Transform t = CarScene.Controller.transform;
        Frames(1);
        t.eulerAngles = new Vector3(10f, 30f, 80f);
        Frames(1);
        // Without F the roll of 80° is left as it is.
        NearAngle(80, t.eulerAngles.z);
        Input.SetKey(KeyCode.F, true);
        Frames(1);
        NearAngle(10, t.eulerAngles.x);
        NearAngle(30, t.eulerAngles.y);
        NearAngle(0, t.eulerAngles.z);
    }

    [Fact]
    public void Controller_InactiveClearsOnlyMotorTorque_AndSuspensionFollowsTheInspector()
    {
        EngineLoop.Reset();
        CarScene.Build();
        CarController car = CarScene.Controller;
        Input.SetAxis("Vertical", 1f);
        Input.SetAxis("Horizontal", 1f);
        Input.SetKey(KeyCode.Space, true);
        Frames(1);
        // Values changed on the controller reach both axles on the next frame.
        car.damperValue = 1500f;
        car.springValue = 20000f;
        Frames(1);
        Near(1500, Axle(0, true).damperUnitReboundForce);
        Near(20000, Axle(1, false).springForce);
        Near(20000, Axle(0, true).springForce);

        // An inactive vehicle loses only its motor torque: the brake of 1000 + 20 and the 42°
        // steer still follow input.
        car.vehicleIsActive = false;
        Frames(1);
        Near(0, Axle(1, true).motorTorque);
        Near(1020, Axle(1, true).brakeTorque);
        Near(42, Axle(0, true).steerAngle);
    }

    [Fact]
    public void Controller_StartMakesTheRtsCameraFollowBehindTheCar_AndTheMapCameraTracksIt()
    {
        EngineLoop.Reset();
        CarScene.Build();
        // One frame lets Start switch the RTS camera to follow behind.
        Frames(1);
        RtsCamera cam = UnityEngine.Object.FindObjectOfType<RtsCamera>();
        Assert.True(cam.FollowBehind);
        Transform car = CarScene.Controller.transform;
        car.position = new Vector3(30f, 0f, -40f);
        car.eulerAngles = new Vector3(0f, 90f, 0f);
        Frames(1);
        // The follow camera sits 20 units from the car and takes its yaw; the map camera stays
        // above the car at height 50.
        Near(20, Vector3.Distance(cam.transform.position, car.position));
        NearAngle(90, cam.transform.eulerAngles.y);
        Transform map = UnityEngine.Object.FindObjectOfType<CameraFollow>().transform;
        Near(30, map.position.x);
        Near(-40, map.position.z);
        Near(50, map.position.y);
    }

    [Fact]
    public void CameraShake_LastsSecondsOverDecreaseFactorWithinShakeAmount()
    {
        EngineLoop.Reset();
        // CameraShake's state is static, so a zero-length shake first stops any shake an earlier
        // test left running.
        CameraShake.Shake(0f);
        CarScene.Build();
        CameraShake shake = UnityEngine.Object.FindObjectOfType<CameraShake>();
        shake.decreaseFactor = 2f;
        Frames(1);
        Assert.Equal(Vector3.zero, CameraShake.ShakePosition);
        CameraShake.Shake();
        Frames(1);
        Assert.NotEqual(Vector3.zero, CameraShake.ShakePosition);
        // The offset never exceeds shakeAmount.
        Assert.True(CameraShake.ShakePosition.magnitude <= shake.shakeAmount);
        // 0.6 s at twice the speed: about 15 frames of 0.02 s (one more for rounding).
        Frames(12);
        Assert.NotEqual(Vector3.zero, CameraShake.ShakePosition);
        Frames(4);
        // 13 frames so far are 0.26 s; four more reach 0.34 s, past the 0.3 s the shake lasts.
        Assert.Equal(Vector3.zero, CameraShake.ShakePosition);
    }
}
