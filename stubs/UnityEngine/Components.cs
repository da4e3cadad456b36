// Stand-in for UnityEngine's built-in components and assets (Unity engine: physics, audio, animation, camera,
// CanvasGroup, vehicles, rendering assets). Headless: they keep the values they are given. After Play an
// AudioSource is playing for its clip's length, or on and on when it loops (extra public setter AudioClip.length,
// 0 at first, so a sound ends after the frame it started in). Physics.Raycast hits the
// box of each enabled Collider (extra public members center/size/bounds) on an active object whose layer is in the
// mask; Camera is a perspective camera (extra fieldOfView) over Screen.width x Screen.height. A Rigidbody that is
// given a velocity and is not kinematic flies under gravity each frame until its path meets an enabled Collider
// (not its own), where it stops.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class Material : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Animator : Behaviour
    {
        [NonSerialized] System.Collections.Generic.Dictionary<string, bool> bools;

        /// <summary>
        /// Any name is stored and read back; Unity keeps only the parameters defined in its
        /// controller and warns about others.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            (bools ?? (bools = new System.Collections.Generic.Dictionary<string, bool>()))[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools != null && bools.TryGetValue(name, out bool v) && v;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        [NonSerialized] float startedAt = -1f;

        public bool isPlaying
        {
            get { return startedAt >= 0f && clip != null && (loop || Time.unscaledTime - startedAt <= clip.length); }
        }

        public void Play() { startedAt = Time.unscaledTime; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// Every collider is an axis-aligned box from center and size scaled by lossyScale, with
        /// rotation ignored; Unity's bounds enclose the collider's actual rotated shape.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale);
                return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class WheelCollider : Collider
    {
        public float brakeTorque { get; set; }
        public float motorTorque { get; set; }
        public float steerAngle { get; set; }
        /// <summary>
        /// Settable here, while Unity's WheelCollider.rpm is read-only and comes from the
        /// simulation; the torques and steer angle above move nothing in this stub.
        /// </summary>
        public float rpm { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; set; }
    }

    public class Rigidbody : Component
    {
        static System.Collections.Generic.List<Rigidbody> moving = new System.Collections.Generic.List<Rigidbody>();

        Vector3 v;

        public Vector3 centerOfMass { get; set; }
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;

        public Vector3 velocity
        {
            get { return v; }
            set
            {
                v = value;
                if (v != Vector3.zero && !moving.Contains(this))
                {
                    moving.Add(this);
                }
            }
        }

        internal static void StepAll(float deltaTime)
        {
            moving.RemoveAll(b => !b || b.v == Vector3.zero);
            foreach (Rigidbody b in moving.ToArray())
            {
                b.Step(deltaTime);
            }
        }

        void Step(float deltaTime)
        {
            if (isKinematic || !gameObject.activeInHierarchy)
            {
                return;
            }
            Vector3 from = transform.position;
            Vector3 to = from + v * deltaTime + Physics.gravity * (0.5f * deltaTime * deltaTime);
            Vector3 path = to - from;
            float best = path.magnitude;
            bool landed = false;
            Ray ray = new Ray(from, path);
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                // A hit ends the motion dead, with no bounce, friction, drag or OnCollisionEnter
                // message; Unity resolves contacts and sends collision messages.
                if (c.enabled && c.transform.root != transform.root && c.bounds.IntersectRay(ray, out float d) && d <= best)
                {
                    best = d;
                    landed = true;
                }
            }
            if (landed)
            {
                transform.position = ray.GetPoint(best);
                v = Vector3.zero;
                return;
            }
            transform.position = to;
            v += Physics.gravity * deltaTime;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>
        /// Any enabled camera qualifies, the first that FindObjectsOfType gives; Unity's
        /// Camera.main wants the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        float Aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / Screen.width * 2f - 1f;
            float ny = pos.y / Screen.height * 2f - 1f;
            Vector3 local = new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Mathf.Abs(local.z) < 1e-6f)
            {
                return new Vector3(0.5f, 0.5f, 0f);
            }
            return new Vector3((local.x / (local.z * TanHalf * Aspect) + 1f) / 2f, (local.y / (local.z * TanHalf) + 1f) / 2f, local.z);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray, maxDistance, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(new Ray(origin, direction), maxDistance, layerMask, out RaycastHit hit);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(new Ray(origin, direction), maxDistance, layerMask, out hitInfo);
        }

        static bool Cast(Ray ray, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance;
            bool found = false;
            if (ray.direction == Vector3.zero)
            {
                return false;
            }
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (c.bounds.IntersectRay(ray, out float d) && d <= best)
                {
                    best = d;
                    found = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c };
                }
            }
            return found;
        }
    }
}
