// Stand-in for MLSpace's RagdollManager and BodyColliderScript (MLSpace Ragdoll Manager, Asset
// Store): no physics, startRagdoll does nothing. rootTransform is the extra inspector field `root`
// (the hips bone, which the example's ragdoll prefab sets; the object's own transform when unset).
using UnityEngine;

namespace MLSpace
{
    public class RagdollManager : MonoBehaviour
    {
        public Transform root;

        public Transform rootTransform
        {
            get { return root ? root : transform; }
        }

        public void startRagdoll(int[] hit_parts = null, Vector3? hitForce = null, Vector3? hitPoint = null, bool ignoreHitInterval = false)
        {
        }
    }

    public class BodyColliderScript : MonoBehaviour
    {
        public int index;
    }
}
