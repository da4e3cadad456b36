// Stand-in for the "RTS Camera" script pack's RtsCamera and RtsCameraKeys (free asset, global
// namespace): each LateUpdate the look-at point moves to the followed target, is clamped to
// MinBounds..MaxBounds, and the camera's transform is placed above and behind it at a fixed
// distance and tilt (behind the target's yaw when FollowBehind). No smoothing, zoom or key panning.
using UnityEngine;

public class RtsCamera : MonoBehaviour
{
    const float distance = 20f;
    const float tilt = 45f;

    public Vector3 MinBounds = new Vector3(-10000f, -10000f, -10000f);
    public Vector3 MaxBounds = new Vector3(10000f, 10000f, 10000f);
    public bool FollowBehind;

    Transform followTarget;
    Vector3 lookAt;
    float yaw;

    public void Follow(Transform followTarget)
    {
        this.followTarget = followTarget;
    }

    public void Follow(GameObject followTarget, bool snap)
    {
        Follow(followTarget.transform);
    }

    void LateUpdate()
    {
        if (followTarget)
        {
            lookAt = followTarget.position;
            if (FollowBehind)
            {
                yaw = followTarget.eulerAngles.y;
            }
        }
        lookAt = new Vector3(
            Mathf.Clamp(lookAt.x, MinBounds.x, MaxBounds.x),
            Mathf.Clamp(lookAt.y, MinBounds.y, MaxBounds.y),
            Mathf.Clamp(lookAt.z, MinBounds.z, MaxBounds.z));
        Quaternion rotation = Quaternion.Euler(new Vector3(tilt, yaw, 0f));
        transform.rotation = rotation;
        transform.position = lookAt - rotation * Vector3.forward * distance;
    }
}

public class RtsCameraKeys : MonoBehaviour
{
    public bool AllowMove;
}
