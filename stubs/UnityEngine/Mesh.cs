// Stand-in for the Unity engine (UnityEngine.dll): meshes and their renderers, in plain form. It is not Unity.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;
using Numerics = System.Numerics;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_UV = new Vector2[0];
        private Vector2[] m_UV2 = new Vector2[0];
        private Color32[] m_Colors32 = new Color32[0];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private List<int[]> m_SubMeshes = new List<int[]>();
        private List<(string name, List<Vector3[][]> frames)> m_BlendShapes = new List<(string, List<Vector3[][]>)>();

        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }

        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }

        public Vector4[] tangents { get => Copy(m_Tangents); set => m_Tangents = Copy(value); }

        public Vector2[] uv { get => Copy(m_UV); set => m_UV = Copy(value); }

        public Vector2[] uv2 { get => Copy(m_UV2); set => m_UV2 = Copy(value); }

        public Color32[] colors32 { get => Copy(m_Colors32); set => m_Colors32 = Copy(value); }

        public BoneWeight[] boneWeights { get => Copy(m_BoneWeights); set => m_BoneWeights = Copy(value); }

        public Matrix4x4[] bindposes { get => Copy(m_Bindposes); set => m_Bindposes = Copy(value); }

        public int vertexCount => m_Vertices.Length;

        public int subMeshCount => m_SubMeshes.Count;

        public int blendShapeCount => m_BlendShapes.Count;

        public int[] GetIndices(int submesh) => Copy(m_SubMeshes[submesh]);

        /// <summary>
        /// Missing submeshes are added as empty ones, and the indices are not checked against the
        /// vertex count; Unity refuses a submesh index at or beyond subMeshCount and checks the
        /// indices.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            while (m_SubMeshes.Count <= submesh)
                m_SubMeshes.Add(new int[0]);
            m_SubMeshes[submesh] = Copy(triangles);
        }

        public string GetBlendShapeName(int shapeIndex) => m_BlendShapes[shapeIndex].name;

        /// <summary>
        /// frameWeight is ignored and never stored, unlike Unity, which keeps each frame's weight.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var index = m_BlendShapes.FindIndex(shape => shape.name == shapeName);
            if (index < 0)
            {
                m_BlendShapes.Add((shapeName, new List<Vector3[][]>()));
                index = m_BlendShapes.Count - 1;
            }
            var frame = new[] { deltaVertices, deltaNormals, deltaTangents }.Select(deltas => deltas != null ? Copy(deltas) : new Vector3[vertexCount]);
            m_BlendShapes[index].frames.Add(frame.ToArray());
        }

        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var frame = m_BlendShapes[shapeIndex].frames[frameIndex];
            frame[0].CopyTo(deltaVertices, 0);
            frame[1].CopyTo(deltaNormals, 0);
            frame[2].CopyTo(deltaTangents, 0);
        }

        // Each vertex gets the sum of the (area weighted) normals of its triangles.
        public void RecalculateNormals()
        {
            var sums = new Numerics.Vector3[vertexCount];
            foreach (var (a, b, c) in Triangles())
            {
                var normal = Numerics.Vector3.Cross(Position(b) - Position(a), Position(c) - Position(a));
                sums[a] += normal;
                sums[b] += normal;
                sums[c] += normal;
            }
            m_Normals = sums.Select(sum => Vector3.FromNumerics(Normalize(sum))).ToArray();
        }

        // Each vertex gets the direction in which u grows on its triangles, made perpendicular to its normal;
        // w is -1 where v grows against cross(normal, tangent).
        public void RecalculateTangents()
        {
            var uSums = new Numerics.Vector3[vertexCount];
            var vSums = new Numerics.Vector3[vertexCount];
            var uv = m_UV.Length == vertexCount ? m_UV : new Vector2[vertexCount];
            foreach (var (a, b, c) in Triangles())
            {
                Numerics.Vector3 edge1 = Position(b) - Position(a), edge2 = Position(c) - Position(a);
                float du1 = uv[b].x - uv[a].x, dv1 = uv[b].y - uv[a].y, du2 = uv[c].x - uv[a].x, dv2 = uv[c].y - uv[a].y;
                var determinant = du1 * dv2 - du2 * dv1;
                if (determinant == 0)
                    continue;
                var uDirection = (edge1 * dv2 - edge2 * dv1) / determinant;
                var vDirection = (edge2 * du1 - edge1 * du2) / determinant;
                foreach (var index in new[] { a, b, c })
                {
                    uSums[index] += uDirection;
                    vSums[index] += vDirection;
                }
            }
            m_Tangents = new Vector4[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                var normal = m_Normals[i].ToNumerics();
                var tangent = Normalize(uSums[i] - normal * Numerics.Vector3.Dot(normal, uSums[i]));
                var w = Numerics.Vector3.Dot(Numerics.Vector3.Cross(normal, tangent), vSums[i]) < 0 ? -1 : 1;
                m_Tangents[i] = new Vector4(tangent.X, tangent.Y, tangent.Z, w);
            }
        }

        internal override Object Clone()
        {
            var copy = (Mesh)base.Clone();
            copy.m_SubMeshes = new List<int[]>(m_SubMeshes);
            copy.m_BlendShapes = m_BlendShapes.Select(shape => (shape.name, new List<Vector3[][]>(shape.frames))).ToList();
            return copy;
        }

        internal IEnumerable<(int, int, int)> Triangles()
            => m_SubMeshes.SelectMany(indices => Enumerable.Range(0, indices.Length / 3).Select(t => (indices[3 * t], indices[3 * t + 1], indices[3 * t + 2])));

        private Numerics.Vector3 Position(int index) => m_Vertices[index].ToNumerics();

        private static Numerics.Vector3 Normalize(Numerics.Vector3 v) => v.LengthSquared() > 1e-20f ? Numerics.Vector3.Normalize(v) : Numerics.Vector3.Zero;

        private static T[] Copy<T>(T[] array) => array != null ? (T[])array.Clone() : new T[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public int lightmapIndex = -1;
        public Vector4 lightmapScaleOffset = new Vector4(1, 1, 0, 0);

        internal virtual Mesh renderedMesh => GetComponent<MeshFilter>()?.sharedMesh;

        // The world box of its mesh.
        public Bounds bounds
        {
            get
            {
                // Each vertex is moved to the world before boxing, which for a rotated object
                // gives a tighter box than Unity, which transforms the corners of the mesh's local
                // box; with no mesh the box is a point at the transform's origin.
                var matrix = transform.localToWorldMatrix;
                var vertices = (renderedMesh ? renderedMesh.vertices : new Vector3[0]).DefaultIfEmpty(Vector3.zero);
                return Bounds.FromPoints(vertices.Select(vertex => matrix.MultiplyPoint(vertex).ToNumerics()));
            }
        }

        // The enabled probes of the scene, each weighted by 1 / (1 + its distance from the renderer).
        public void GetClosestReflectionProbes(List<ReflectionProbeBlendInfo> result)
        {
            // Unity lists only probes whose box reaches the renderer and scales their weights to
            // sum to one, but here every active probe is listed and the weights need not sum to
            // one: probes 0 and 3 units away get 1 and 0.25.
            result.Clear();
            var center = bounds.center.ToNumerics();
            foreach (ReflectionProbe probe in FindObjectsOfType(typeof(ReflectionProbe)))
            {
                if (probe.isActiveAndEnabled)
                    result.Add(new ReflectionProbeBlendInfo { probe = probe, weight = 1 / (1 + Numerics.Vector3.Distance(center, probe.bounds.center.ToNumerics())) });
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;

        internal override Mesh renderedMesh => sharedMesh;

        // Linear blend skinning of the shared mesh with the bones' current matrices, into the renderer's local space.
        public void BakeMesh(Mesh mesh)
        {
            // Blend shapes are left out, unlike Unity, which bakes in their current weights, and
            // uv and colors of the target mesh are left as they were.
            var worldToLocal = transform.localToWorldMatrix.inverse;
            var bindposes = sharedMesh.bindposes;
            var skinning = bones.Select((bone, i) => (worldToLocal * bone.localToWorldMatrix * bindposes[i]).ToNumerics()).ToArray();
            var weights = sharedMesh.boneWeights;
            var matrices = weights.Length == 0
                ? sharedMesh.vertices.Select(_ => Numerics.Matrix4x4.Identity).ToArray()
                : weights.Select(w => skinning[w.boneIndex0] * w.weight0 + skinning[w.boneIndex1] * w.weight1 + skinning[w.boneIndex2] * w.weight2 + skinning[w.boneIndex3] * w.weight3).ToArray();
            mesh.vertices = sharedMesh.vertices.Select((v, i) => Vector3.FromNumerics(Numerics.Vector3.Transform(v.ToNumerics(), matrices[i]))).ToArray();
            mesh.normals = sharedMesh.normals.Select((n, i) => Vector3.FromNumerics(Numerics.Vector3.TransformNormal(n.ToNumerics(), matrices[i])).normalized).ToArray();
            mesh.tangents = sharedMesh.tangents.Select((t, i) =>
            {
                var tangent = Vector3.FromNumerics(Numerics.Vector3.TransformNormal(((Vector3)t).ToNumerics(), matrices[i])).normalized;
                return new Vector4(tangent.x, tangent.y, tangent.z, t.w);
            }).ToArray();
            for (int i = 0; i < sharedMesh.subMeshCount; i++)
                mesh.SetTriangles(sharedMesh.GetIndices(i), i);
        }
    }
}
