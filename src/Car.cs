/*
 * Drives a car through Unity WheelColliders from the Vertical, Horizontal and Space inputs. Each
 * physics step it steers the steering wheels and turns their meshes to match, spins every wheel
 * mesh by its collider rpm, and applies either brake torque to all wheels or motor torque to the
 * powered ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class Car : MonoBehaviour
{
    private Rigidbody _rb;
    private WheelCollider[] _wcs;
    public Transform centreOfMass;
    public List<Transform> wheels;
    public Transform[] wheelsSteer;
    public Transform[] wheelsPower;
    public float motorPower;
    public float maxTurn;
    private float instantPower;
    private float brake;
    private float wheelTurn;

    private Rigidbody rigidbody
    {
        get
        {
            if (this._rb == null)
                this._rb = this.GetComponent<Rigidbody>();
            return this._rb;
        }
    }

    /// <summary>
    /// Built once on first access, in the order of wheels, so index i holds the collider of
    /// wheels[i]; later changes to wheels are not picked up.
    /// </summary>
    private WheelCollider[] wheelColliders
    {
        get
        {
            if (this._wcs == null)
            {
                this._wcs = new WheelCollider[this.wheels.Count];
                for (int index = 0; index < this.wheels.Count; ++index)
                    this._wcs[index] = this.wheels[index].GetComponent<WheelCollider>();
            }
            return this._wcs;
        }
    }

    /// <summary>
    /// Rigidbody.centerOfMass is in local space, so the marker's world position is converted first.
    /// </summary>
    private void Start() => this.rigidbody.centerOfMass = this.transform.InverseTransformPoint(this.centreOfMass.position);

    private void FixedUpdate()
    {
        // Example: axis 1, motorPower 1000 and a 0.02 s step give 20 torque.
        this.instantPower = Input.GetAxis("Vertical") * this.motorPower * Time.deltaTime;
        this.wheelTurn = Input.GetAxis("Horizontal") * this.maxTurn;
        // Example: mass 1500 gives 150 brake torque while Space is held.
        this.brake = !Input.GetKey(KeyCode.Space) ? 0.0f : this.rigidbody.mass * 0.1f;
        for (int index = 0; index < this.wheelsSteer.Length; ++index)
        {
            this.getCollider(this.wheelsSteer[index]).steerAngle = this.wheelTurn;
            Vector3 localEulerAngles = this.wheelsSteer[index].localEulerAngles;
            this.wheelsSteer[index].localEulerAngles = new Vector3(localEulerAngles.x, this.getCollider(this.wheelsSteer[index]).steerAngle - localEulerAngles.z + 90f, localEulerAngles.z);
        }
        // rpm / 60 * 360 is degrees per second; at 60 rpm and a 0.02 s step that is 7.2 degrees
        // this step.
        for (int index = 0; index < this.wheels.Count; ++index)
            this.wheels[index].Rotate(0.0f, (float) (-this.getCollider(this.wheels[index]).rpm / 60.0 * 360.0) * Time.deltaTime, 0.0f);
        if (this.brake > 0.0)
        {
            for (int index = 0; index < this.wheels.Count; ++index)
                this.getCollider(this.wheels[index]).brakeTorque = this.brake;
            for (int index = 0; index < this.wheelsPower.Length; ++index)
                this.getCollider(this.wheelsPower[index]).motorTorque = 0.0f;
        }
        else
        {
            for (int index = 0; index < this.wheels.Count; ++index)
                this.getCollider(this.wheels[index]).brakeTorque = 0.0f;
            for (int index = 0; index < this.wheelsPower.Length; ++index)
                this.getCollider(this.wheelsPower[index]).motorTorque = this.instantPower;
        }
    }

    private WheelCollider getCollider(Transform w)
    {
        // Steering and powered transforms must also be in wheels; IndexOf returns -1 otherwise.
        return this.wheelColliders[this.wheels.IndexOf(w)];
    }
}
