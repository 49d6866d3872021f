/*
 * Plain data carriers for what the exporter reads off Unity objects: transforms, bones, colors,
 * bone weights and vertex buffers, with Draco-compressed submeshes as an alternative form of the
 * vertex data. Vector, quaternion and matrix types here come from System.Numerics, not
 * UnityEngine, so Unity values must be converted before they are stored. The constructors keep the
 * lists they are given rather than copies.
 */
using System.Collections.Generic;
using System.Numerics;

namespace HEOExporter.Common
{
    public class HELTransform
    {
        public Vector3 Position { get; }
        public Quaternion Rotation { get; }
        public Vector3 Scale { get; }
        public int InstanceID { get; }

        public HELTransform(Vector3 position, Quaternion rotation, Vector3 scale, int instanceId)
        {
            Position = position;
            Rotation = rotation;
            Scale = scale;
            InstanceID = instanceId;
        }
    }

    /// <summary>
    /// A bone: its matrix is the bind pose inverted and transposed.
    /// </summary>
    public class HELBone
    {
        public string Name { get; }
        public Matrix4x4 Matrix { get; }
        public int InstanceID { get; }

        public HELBone(string name, Matrix4x4 matrix, int instanceId)
        {
            Name = name;
            Matrix = matrix;
            InstanceID = instanceId;
        }
    }

    public struct HELColor
    {
        /// <summary>
        /// One byte per channel, so each runs from 0 to 255.
        /// </summary>
        public byte R, G, B, A;

        public HELColor(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    public struct HELBoneWeight
    {
        /// <summary>
        /// Four influences per vertex: Indices holds the bone numbers as float components, and
        /// Weights holds the matching weights in the same x, y, z, w order.
        /// </summary>
        public Vector4 Indices, Weights;

        public HELBoneWeight(Vector4 indices, Vector4 weights)
        {
            Indices = indices;
            Weights = weights;
        }
    }

    public enum HELVertexAttribute
    {
        /// <summary>
        /// Members are numbered by position, from Position 0 through BlendIndices 13 (TexCoord0 is
        /// 4), so inserting or reordering members changes the value of every later one.
        /// </summary>
        Position, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7,
        BlendWeight, BlendIndices,
    }

    /// <summary>
    /// One Draco-compressed submesh.
    /// </summary>
    public class HELDracoPrimitive
    {
        public uint indexCount;
        public uint vertexCount;
        public byte[] data;
        /// <summary>
        /// Each attribute present in the primitive maps to its attributeId and componentCount pair.
        /// </summary>
        public Dictionary<HELVertexAttribute, (uint attributeId, int componentCount)> vertexAttributes;
    }

    /// <summary>
    /// A mesh's vertex data; when useDracoComp, DracoPrimitiveList holds it compressed and OriginVertexBuffer plain.
    /// </summary>
    public class HELVertexBuffer
    {
        public List<Vector3> Vertices { get; }
        public List<Vector3> Normals { get; }
        public List<Vector4> Tangents { get; }
        public List<Vector2> UV { get; }
        public List<Vector2> UV2 { get; }
        public List<HELColor> Colors { get; }
        public List<HELBoneWeight> BoneWeights { get; }
        public int SubMeshCount { get; }
        public List<int[]> IndicesList { get; }
        public int BlendShapeCount { get; }
        public int VertexCount { get; }
        public List<string> BlendShapeNames { get; }

        /// <summary>
        /// These three are public fields rather than get-only properties, so they can be set after
        /// construction, including on an instance made with the empty constructor.
        /// </summary>
        public bool useDracoComp;
        public List<HELDracoPrimitive> DracoPrimitiveList;
        public HELVertexBuffer OriginVertexBuffer;

        /// <summary>
        /// Leaves every get-only property at its default: null lists and zero counts.
        /// </summary>
        public HELVertexBuffer()
        {
        }

        public HELVertexBuffer(List<Vector3> vertices, List<Vector3> normals, List<Vector4> tangents, List<Vector2> uv, List<Vector2> uv2, List<HELColor> colors, List<HELBoneWeight> boneWeights, int subMeshCount, List<int[]> indicesList, int blendShapeCount, int vertexCount, List<string> blendShapeNames)
        {
            Vertices = vertices;
            Normals = normals;
            Tangents = tangents;
            UV = uv;
            UV2 = uv2;
            Colors = colors;
            BoneWeights = boneWeights;
            SubMeshCount = subMeshCount;
            IndicesList = indicesList;
            BlendShapeCount = blendShapeCount;
            VertexCount = vertexCount;
            BlendShapeNames = blendShapeNames;
        }
    }
}
