using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public static Transform Target;

    private static CameraFollow inst;

    public static CameraFollow instance { get { return inst; } }

    // Use this for initialization
    void Awake()
    {
        inst = this;
    }

    // Update is called once per frame
    void Update()
    {
        if (Target)
        {
            // Only x and z track the target; the camera's own height stays unchanged.
            transform.position = new Vector3(Target.position.x, transform.position.y, Target.position.z);
        }
    }
}
