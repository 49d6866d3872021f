/*
 * Immutable records linking a mesh to its rendering. CHEOMesh holds the mesh's instance id,
 * lightmap flag, bones, materials, name and renderer component, and CHEOMeshRenderer pairs a mesh
 * with materials, a lightmap index and a scale-offset; the skinned variant adds bones. The sample
 * program reads Materials from a CHEOMeshRenderer stored under HEOMeshRenderer.
 */
using System.Numerics;
using HEOExporter.Common;
using HEOExporter.HEOComponent;

namespace HEOExporter.HEO
{
    /// <summary>
    /// A mesh; the exporter asks its renderer for the vertex buffer.
    /// </summary>
    public class CHEOMesh
    {
        public int MeshInstanceID { get; }
        public bool UseLightmap { get; }
        public HELBone[] Bones { get; }
        public CHEOMaterial[] Materials { get; }
        public string Name { get; }
        public IHEORendererComponent Renderer { get; }

        public CHEOMesh(int meshInstanceId, bool useLightmap, HELBone[] bones, CHEOMaterial[] materials, string name, IHEORendererComponent renderer)
        {
            MeshInstanceID = meshInstanceId;
            UseLightmap = useLightmap;
            Bones = bones;
            Materials = materials;
            Name = name;
            Renderer = renderer;
        }
    }

    public class CHEOMeshRenderer
    {
        public CHEOMesh Mesh { get; }
        public CHEOMaterial[] Materials { get; }
        public int LightmapIndex { get; }
        public Vector4 LightmapScaleOffset { get; }

        /// <summary>
        /// The materials here and those on the mesh are separate arrays stored as given, not
        /// copies, so nothing keeps them equal; the same holds for Bones on the skinned renderer
        /// and on its mesh.
        /// </summary>
        public CHEOMeshRenderer(CHEOMesh mesh, CHEOMaterial[] materials, int lightmapIndex, Vector4 lightmapScaleOffset)
        {
            Mesh = mesh;
            Materials = materials;
            LightmapIndex = lightmapIndex;
            LightmapScaleOffset = lightmapScaleOffset;
        }
    }

    public class CHEOSkinnedMeshRenderer : CHEOMeshRenderer
    {
        public HELBone[] Bones { get; }

        public CHEOSkinnedMeshRenderer(CHEOMesh mesh, CHEOMaterial[] materials, int lightmapIndex, Vector4 lightmapScaleOffset, HELBone[] bones)
            : base(mesh, materials, lightmapIndex, lightmapScaleOffset)
        {
            Bones = bones;
        }
    }
}
