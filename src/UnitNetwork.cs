using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Base for units whose position, facing and state the server sends to every client. Clients ease
/// toward the received values and step them forward by the reported delay.
/// </summary>
public class UnitNetwork : NetworkBehaviour
{
    public int CUID;

    #region Movement

    protected Vector3 _newPosition;
    protected Quaternion _newRotation;
    protected Vector3 _lastPosition;
    protected Quaternion _lastRotation;
    private double _lastRotationTime;


    public Vector3 position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }
    public Quaternion rotation
    {
        get { return transform.rotation; }
        set { transform.rotation = value; }
    }
    public float rotationY{
        get { return transform.eulerAngles.y; }
    }

    private float lerpRate = 5f;

    /// <summary>
    /// Starting at -1 makes the first server Update always send. After that a full update goes out
    /// at least every serverTransmitTime seconds of unscaled time, even for a unit that has not
    /// moved.
    /// </summary>
    private float serverTimerTransmit = -1f;
    private float serverTransmitTime = 10f;

    /// <summary>
    /// Between forced sends, an update goes out only once position or rotation has moved past these
    /// thresholds since the last send.
    /// </summary>
    private float posThreshold = 0.1f;
    private float rotThreshold = 0.025f;

    private void Awake()
    {
        _lastPosition = position;
        _lastRotation = rotation;
        _lastRotationTime = Time.unscaledTime;
    }

    protected virtual void Update()
    {
        if (GameNetworkManager.IsServer)
        {
            if (netSendCondition())
            {
                sendMovement();
            }
        }
        else
        {
            // A zero target means nothing has been received yet, so the unit is not moved.
            if (_newPosition != Vector3.zero)
            {
                // Within 3 units of the target the unit eases toward it. Farther away it snaps
                // through setPosition, which also resets the last and new positions.
                if (position.isNear(_newPosition, 3f))
                {
                    // Within 0.2 units the unit stays put, so it does not creep toward the target
                    // forever.
                    if (_newPosition.isNear(position, 0.2f)){
                        // do nothing, position is close enough to source
                    }
                    else
                    {
                        // Each frame covers deltaTime * 5 of the remaining gap. At 60 fps that is
                        // about 8%.
                        position = Vector3.Lerp(position, _newPosition, Time.deltaTime * lerpRate);
                    }
                }
                else
                {
                    setPosition(_newPosition);
                }
            }

            rotation = Quaternion.Lerp(rotation, _newRotation, Time.deltaTime * lerpRate);
        }
    }

    public virtual bool netSendCondition()
    {
        return true;
    }

    public virtual void setPosition(Vector3 _position)
    {
        position = _position;
        _lastPosition = _position;
        _newPosition = _position;
    }

    public virtual void setRotation(float _rotationY)
    {
        setRotation(Quaternion.Euler(new Vector3(0, _rotationY, 0)));
    }

    public virtual void setRotation(Quaternion _rotation)
    {
        rotation = _rotation;
        _lastRotation = _rotation;
        _newRotation = _rotation;
    }

    private void sendMovement()
    {
        if (Time.unscaledTime > serverTimerTransmit)
        {
            sendUpdate();
            serverTimerTransmit = Time.unscaledTime + serverTransmitTime;
        }
        else if (!position.isNear(_lastPosition, posThreshold) ||
                 !rotation.isApprox(_lastRotation, rotThreshold))
        {
            sendUpdate();
        }
    }

    /// <summary>
    /// Prepares a packet to be sent to all clients whenever a change in location, state, or rotation occurs
    /// </summary>
    public void sendUpdate()
    {
        // Non-human units send state -1.
        int state = -1;
        float rotation_compiled = rotationY;
        if (this is UnitHuman) {
            UnitHuman h = this as UnitHuman;
            state = (int)h.state;
            // An identity rot means no facing was ordered, so the body's yaw is sent. Otherwise
            // the ordered facing is sent.
            if (h.rot != Quaternion.identity)
            {
                rotation_compiled = h.rot.eulerAngles.y;
            }
        }
            
        GameNetworkStreamer.SendPosition(
            CUID, position, rotation_compiled, 
            state, 
            null, -1
        );
        // Storing what was just sent lets the threshold checks measure change since the last send.
        _lastPosition = position;
        _lastRotation = rotation;
    }

    public virtual void recieveMovement(Vector3 _position, float _rotationY, State _state, int _delayMS)
    {
        // For example, 120 ms becomes 0.12 s.
        float secsDelay = _delayMS/1000f;
        Quaternion _rotation = Quaternion.Euler(new Vector3(0, _rotationY, 0));
        // The received position is pushed forward along the travel direction by secsDelay world
        // units. The shift is not scaled by speed.
        _newPosition = _predictPosition(_position, _lastPosition, secsDelay);
        _newRotation = _rotation;
        

        // extrapolation

        // Sets rotation to the extrapolated rotation - should need to extrapolate far into the future.
        // A second update in the same frame has no time span to extrapolate over.
        if (_rotation.isApprox(_lastRotation, 25f) && Time.unscaledTime > _lastRotationTime)
        {
            _newRotation = _predictRotation(_lastRotationTime, _lastRotation, Time.unscaledTime, _rotation, Time.unscaledTime + secsDelay);
        }

        // Sets position back for future "_lastPosition" use
        if (!position.isNear(_lastPosition, 5))
        {
            _lastPosition = _predictPosition(_position, _lastPosition, -secsDelay);
        }
        else
        {
            _lastPosition = position;
        }
        _lastRotation = rotation;
        _lastRotationTime = Time.unscaledTime;


        if (this is UnitHuman)
        {
            (this as UnitHuman).stateChange(_state);
        }
    }

    #region Extrapolation

    /// <summary>
    /// Returns to plus the unit direction from frm to to, times d. For example, frm (0,0,0), to
    /// (2,0,0) and d 0.1 give (2.1,0,0). A negative d steps backward. When to equals frm the
    /// direction is zero and to is returned unchanged.
    /// </summary>
    private static Vector3 _predictPosition(Vector3 to, Vector3 frm, float d)
    {        // x = x1 + distance
        Vector3 travelDirection = (to - frm).normalized;
        return to + (travelDirection * d);
    }

    /// <summary>
    /// Predict the look rotation based on the current rotation and the previous rotation
    /// </summary>
    /// <param name="t1">Time of previous rotation</param>
    /// <param name="q1">Previous global rotation of the player</param>
    /// <param name="t2">Time of current rotation</param>
    /// <param name="q2">Current global rotation of the player</param>
    /// <param name="t3">The time we want to predict the rotation for</param>
    /// <returns>The predicted future rotation</returns>
    private static Quaternion _predictRotation(double t1, Quaternion q1, double t2, Quaternion q2, double t3)
    {
        Quaternion deltaRotation = q2 * Quaternion.Inverse(q1);

		// For example, t1 = 1, t2 = 2 and t3 = 2.1 give 1.1, so the last turn is repeated 10% past
		// its own span.
		double timeScaleValue = (t3 - t1)/(t2 - t1);

		// Conver the delta rotation to axis angle to work with degreesToRotate
		float degreesToRotate = 0f;
		Vector3 axisToRotateAround = Vector3.zero;
		deltaRotation.ToAngleAxis(out degreesToRotate, out axisToRotateAround);

		// Clear the huge 360 rotation "bug" 
		// I think this happens from quaternions having negative xyzw components sometimes
		// causing the axisToRotateAround to become negative
		if (degreesToRotate > 180)
        {
            // ToAngleAxis gives 0 to 360 degrees. Mapping values above 180 to negative takes the
            // short way round, so 350 becomes -10.
            degreesToRotate -= 360;
        }
            
		// Multiply the degreesToRotate by the scale we want to predict for
		// and a clean it back to 360, otherwise when it hits 360 it resets
		// back to zero, so I clean it out right now.
		degreesToRotate = degreesToRotate * (float)timeScaleValue % 360;
        
		// Turn the axis angle back into a quaternion and return the value
		return Quaternion.AngleAxis (degreesToRotate, axisToRotateAround) * q1;
    }

    #endregion

    #endregion

    #region Unity Scripted Functions

    private void UNetVersion()
    {

    }

    /// <summary>
    /// Nothing is written and false is returned, so this behaviour adds no sync payload. Movement
    /// travels through GameNetworkStreamer instead.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = false;
        // Custom serialization, SyncVars only work server > client)
        return wroteSyncVar;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {

    }

    #endregion
}
