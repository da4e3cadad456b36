// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine): no navigation mesh; after SetDestination the agent walks
// straight to the destination at `speed` each frame (EngineLoop), turning to face its way, and stops within
// stoppingDistance. Extra public members: speed, destination, hasPath, remainingDistance.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        static List<NavMeshAgent> agents = new List<NavMeshAgent>();

        public float speed = 3.5f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity { get; private set; }
        public Vector3 destination { get; private set; }
        public bool hasPath { get; private set; }
        /// <summary>
        /// Always true in this stub; Unity's isOnNavMesh is false for an agent not placed on a
        /// navigation mesh.
        /// </summary>
        public bool isOnNavMesh { get { return true; } }

        public float remainingDistance
        {
            get { return hasPath ? Vector3.Distance(transform.position, destination) : 0f; }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
            if (!agents.Contains(this))
            {
                agents.Add(this);
            }
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            velocity = Vector3.zero;
            desiredVelocity = Vector3.zero;
            return true;
        }

        internal static void StepAll(float deltaTime)
        {
            agents.RemoveAll(a => !a || !a.hasPath);
            foreach (NavMeshAgent a in agents.ToArray())
            {
                a.Step(deltaTime);
            }
        }

        void Step(float deltaTime)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            Vector3 to = destination - transform.position;
            float distance = to.magnitude;
            if (distance <= Mathf.Max(stoppingDistance, 0.01f))
            {
                hasPath = false;
                velocity = Vector3.zero;
                desiredVelocity = Vector3.zero;
                return;
            }
            desiredVelocity = to / distance * speed;
            if (isStopped)
            {
                velocity = Vector3.zero;
                return;
            }
            // Full speed at once and, below, an instant turn; Unity's agent speeds up by its
            // acceleration and turns at its angularSpeed.
            velocity = desiredVelocity;
            float step = Mathf.Min(speed * deltaTime, distance - stoppingDistance);
            transform.position = transform.position + to / distance * step;
            Vector3 flat = new Vector3(to.x, 0f, to.z);
            if (flat.sqrMagnitude > 1e-6f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
