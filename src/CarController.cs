/*
 * Player car driven through WheelController axles. Each physics step while vehicleIsActive, it
 * reads input, measures forward speed in local space, arms the bumper facing the direction of
 * travel, and pushes brake, suspension, motor and speed-scaled steering values to every axle; when
 * inactive it only zeroes motor torque. Start makes the RTS camera follow behind the car.
 */
using MLSpace;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One axle's two wheels; motor and steering choose which per-step values reach them.
/// </summary>
[System.Serializable]
public class AxleInfo
{
    public WheelController leftWheel;
    public WheelController rightWheel;
    public bool motor;
    public bool steering;
}

public class CarController : MonoBehaviour
{
    public Transform COM;
    private Rigidbody _rb;
    public CarBumper frontBumper;
    public CarBumper rearBumper;
    public List<AxleInfo> axleInfos;
    public float xAxis;
    public float yAxis;
    public float direction;
    public float velocity;
    public float speed;
    public float previousSpeed;
    public bool vehicleIsActive = true;
    public float speedSensitiveSteering = 7f;
    public float maxSteeringAngle = 42f;
    public float minSteeringAngle = 20f;
    public float maxSpeed = 10f;
    public float maxMotorTorque = 1000f;
    public float maxBrakeTorque = 1000f;
    public float damperValue = 1100f;
    public float springValue = 34000f;
    private float force = 100f;
    private float offset = 25f;

    private Rigidbody rigidbody
    {
        get
        {
            if (this._rb == null)
                this._rb = this.GetComponent<Rigidbody>();
            return this._rb;
        }
    }

    public void Start()
    {
        // An RtsCamera must exist in the scene, or the call below fails on null.
        RtsCamera rtsCamera = FindObjectOfType<RtsCamera>();
        rtsCamera.Follow(this.gameObject, false);
        rtsCamera.FollowBehind = true;
    }

    private void OnCollisionEnter(Collision col)
    {
        BodyColliderScript component = col.collider.GetComponent<BodyColliderScript>();
        if (!component)
            return;
        int[] indices = new int[1] { component.index };
    }

    public void FixedUpdate()
    {
        if (this.vehicleIsActive)
        {
            this.xAxis = Input.GetAxis("Horizontal");
            this.yAxis = Input.GetAxis("Vertical");
            // Keeps pitch and yaw but zeroes roll.
            if (Input.GetKeyDown(KeyCode.F))
                this.transform.eulerAngles = new Vector3(this.transform.eulerAngles.x, this.transform.eulerAngles.y, 0.0f);
            // Local z of the velocity: positive moving forward, negative reversing.
            this.velocity = this.transform.InverseTransformDirection(this.rigidbody.velocity).z;
            this.speed = Mathf.Abs(this.velocity);
            // At exactly zero velocity both bumpers are off.
            this.frontBumper.isEnabled = this.velocity > 0.0;
            this.rearBumper.isEnabled = this.velocity < 0.0;
            // Steering narrows with speed: at speed 0 it is the full 42 degrees times xAxis; at
            // speed 10 with sensitivity 7 it is 42 / 1.7, about 24.7.
            double steerAngle = this.maxSteeringAngle / (this.speed / 100.0 * this.speedSensitiveSteering + 1.0) * this.xAxis;
            foreach (AxleInfo axleInfo in this.axleInfos)
            {
                if (Input.GetKey(KeyCode.Space))
                {
                    axleInfo.leftWheel.brakeTorque = this.maxBrakeTorque;
                    axleInfo.rightWheel.brakeTorque = this.maxBrakeTorque;
                }
                else
                {
                    axleInfo.leftWheel.brakeTorque = 0.0f;
                    axleInfo.rightWheel.brakeTorque = 0.0f;
                }
                // Every wheel keeps at least 20 brake torque, so holding Space gives
                // maxBrakeTorque + 20.
                axleInfo.leftWheel.brakeTorque += 20f;
                axleInfo.rightWheel.brakeTorque += 20f;
                // Suspension values are re-sent every step, so edits to damperValue and
                // springValue apply on the next step.
                axleInfo.leftWheel.damperUnitBumpForce = this.damperValue;
                axleInfo.leftWheel.damperUnitReboundForce = this.damperValue;
                axleInfo.leftWheel.springForce = this.springValue;
                axleInfo.rightWheel.damperUnitBumpForce = this.damperValue;
                axleInfo.rightWheel.damperUnitReboundForce = this.damperValue;
                axleInfo.rightWheel.springForce = this.springValue;
                if (axleInfo.motor)
                {
                    // Negative Vertical input gives negative torque for reverse.
                    axleInfo.leftWheel.motorTorque = this.maxMotorTorque * this.yAxis;
                    axleInfo.rightWheel.motorTorque = this.maxMotorTorque * this.yAxis;
                }
                if (axleInfo.steering)
                {
                    axleInfo.leftWheel.steerAngle = (float) steerAngle;
                    axleInfo.rightWheel.steerAngle = (float) steerAngle;
                }
            }
        }
        else
        {
            // Only motor torque is cleared; brake, steer and suspension keep their last values.
            foreach (AxleInfo axleInfo in this.axleInfos)
            {
                axleInfo.leftWheel.motorTorque = 0.0f;
                axleInfo.rightWheel.motorTorque = 0.0f;
            }
        }
    }
}
