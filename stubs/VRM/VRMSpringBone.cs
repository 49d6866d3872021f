// Stand-in for UniVRM's spring bone components (VRM): only the fields that HELMediator reads. It is not UniVRM.
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public class VRMSpringBone : MonoBehaviour
    {
        public VRMSpringBoneColliderGroup[] ColliderGroups = new VRMSpringBoneColliderGroup[0];
        public List<Transform> RootBones = new List<Transform>();
        public float m_stiffnessForce;
        public float m_gravityPower;
        public float m_dragForce;
        public float m_hitRadius;
    }

    public class VRMSpringBoneColliderGroup : MonoBehaviour
    {
        public class SphereCollider
        {
            public Vector3 Offset;
            public float Radius;
        }

        public SphereCollider[] Colliders = new SphereCollider[0];
    }
}
