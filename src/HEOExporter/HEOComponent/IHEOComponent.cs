/*
 * The contracts that exported components share: a replaceable InternalDataStorage and an
 * Initialize that CHEOExporter calls on every component, parent nodes first. Derived interfaces
 * add what the exporter reads from particular kinds. Renderers build vertex buffers and
 * blend-shape deltas, reflection probes yield PNG byte arrays, animators point at their node,
 * colliders expose physics settings, and Draco components give quantization values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HEOExporter.Common;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public interface IHEOComponent
    {
        CHEOInternalDataStorage InternalDataStorage { get; set; }

        void Initialize();
    }

    public interface IHEORendererComponent : IHEOComponent
    {
        /// <summary>
        /// Returns a Task, so callers must await it before reading the HELVertexBuffer.
        /// </summary>
        Task<HELVertexBuffer> CreateVertexBuffer(HEODracoSettings heoDracoSettings, List<int> BoneTable, bool isHuman, CHEONodeList heoNodeList, int SelfNodeIndex, CHEOMaterial[] HEOMaterials);

        /// <summary>
        /// Takes caller-owned delta arrays, which an implementation can fill in place, and reports
        /// with a bool; the vectors are System.Numerics types.
        /// </summary>
        bool GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, System.Numerics.Vector3[] deltaVertices, System.Numerics.Vector3[] deltaNormals, System.Numerics.Vector3[] deltaTangents);
    }

    public interface IHEOReflectionProbeComponent : IHEOComponent
    {
        List<byte[]> GetPNGBinaryList();
    }

    public interface IHEOAnimatorComponent : IHEOComponent
    {
        CHEOGameObject m_HEOGameObject { get; set; }
    }

    public interface IHEOColliderComponent : IHEOComponent
    {
        EHEOColliderType m_ColliderType { get; set; }
        EHEOColliderTarget m_ColliderTarget { get; set; }
        bool m_UsePhysics { get; set; }
        bool m_Fixed { get; set; }
        bool m_EnableBody { get; set; }
        float m_Mass { get; set; }
        float m_Restitution { get; set; }
        bool m_AllowCrossOver { get; set; }
        float m_CrossOverRate { get; set; }
        float m_ExtrudeSpeed { get; set; }
        EHEOGroundingDetectionMode m_GroundingDetection { get; set; }
    }

    public interface IHEODracoComponent : IHEOComponent
    {
        bool Enabled { get; }
        int PositionQuantization { get; }
        int NormalQuantization { get; }
        int TexCoordQuantization { get; }
        int ColorQuantization { get; }
    }

    public interface IHEOReflectionProbeDetectTypeComponent : IHEOComponent
    {
        EHEOReflectionProbeDetectType m_ObjectType { get; }
    }

    /// <summary>
    /// The empty interfaces below add no members; they mark a component's kind by type alone, for
    /// code that tests for them.
    /// </summary>
    public interface IHEOLightmapComponent : IHEOComponent { }

    public interface IHEOCustomShaderComponent : IHEOComponent { }

    public interface IHEOAlphaAnimationComponent : IHEOComponent { }

    public interface IHEOCylinderColliderComponent : IHEOComponent { }

    public interface IHEOInfoComponent : IHEOComponent { }

    public interface IHEOLODLevelComponent : IHEOComponent { }

    public interface IHEOMeshColliderComponent : IHEOComponent { }

    public interface IHEOMirrorComponent : IHEOComponent { }

    public interface IHEORotateAnimationComponent : IHEOComponent { }

    public interface IHEOShadowComponent : IHEOComponent { }

    public interface IHEOUVScrollerComponent : IHEOComponent { }
}
