// Stand-in for NWH Wheel Controller 3D's WheelController (Asset Store, global namespace): no
// physics; the wheel keeps the values that the car sets.
using UnityEngine;

public class WheelController : MonoBehaviour
{
    public float brakeTorque { get; set; }

    public float motorTorque { get; set; }

    public float steerAngle { get; set; }

    public float springForce { get; set; }

    public float damperUnitBumpForce { get; set; }

    public float damperUnitReboundForce { get; set; }
}
