using System.Collections.Generic;

namespace HEOExporter.HEO
{
    /// <summary>
    /// A VRM spring bone; ColliderGroups holds the spheres (offset, radius) by the index of the collider's object.
    /// </summary>
    public class CHEOSpringBone
    {
        public List<int> RootBoneIDList = new List<int>();
        public Dictionary<int, List<(System.Numerics.Vector3 offset, float radius)>> ColliderGroups;
        public float StiffnessForce;
        public float GravityPower;
        public float DragForce;
        public float HitRadius;
    }
}
