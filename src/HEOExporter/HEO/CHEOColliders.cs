/*
 * Immutable descriptions of box, sphere, capsule and mesh colliders, each with an enabled flag;
 * centers and sizes use System.Numerics.Vector3. The mesh collider holds its geometry as an
 * HELVertexBuffer instead of a Unity mesh. The sample program reads Center and Size from a
 * CHEOBoxCollider stored under the key HEOBoxCollider.
 */
using System.Numerics;
using HEOExporter.Common;

namespace HEOExporter.HEO
{
    public enum EHEOColliderType
    {
    }

    public enum EHEOColliderTarget
    {
    }

    public enum EHEOGroundingDetectionMode
    {
    }

    public class CHEOBoxCollider
    {
        public bool Enabled { get; }
        public Vector3 Center { get; }
        public Vector3 Size { get; }

        /// <summary>
        /// Values are stored as given; nothing here checks for negative or zero sizes.
        /// </summary>
        public CHEOBoxCollider(bool enabled, Vector3 center, Vector3 size)
        {
            Enabled = enabled;
            Center = center;
            Size = size;
        }
    }

    public class CHEOSphereCollider
    {
        public bool Enabled { get; }
        public Vector3 Center { get; }
        public float Radius { get; }

        public CHEOSphereCollider(bool enabled, Vector3 center, float radius)
        {
            Enabled = enabled;
            Center = center;
            Radius = radius;
        }
    }

    public class CHEOCapsuleCollider
    {
        public bool Enabled { get; }
        public Vector3 Center { get; }
        public float Radius { get; }
        public float Height { get; }
        /// <summary>
        /// Direction is a plain int with no range check in this class.
        /// </summary>
        public int Direction { get; }

        public CHEOCapsuleCollider(bool enabled, Vector3 center, float radius, float height, int direction)
        {
            Enabled = enabled;
            Center = center;
            Radius = radius;
            Height = height;
            Direction = direction;
        }
    }

    public class CHEOMeshCollider
    {
        public bool Enabled { get; }
        public HELVertexBuffer VertexBuffer { get; }

        public CHEOMeshCollider(bool enabled, HELVertexBuffer vertexBuffer)
        {
            Enabled = enabled;
            VertexBuffer = vertexBuffer;
        }
    }
}
