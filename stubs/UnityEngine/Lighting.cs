// Stand-in for the Unity engine (UnityEngine.dll): lights, lightmaps and reflection probes, in plain form. It is not Unity.
namespace UnityEngine
{
    /// <summary>
    /// Unity's LightType also has area light kinds after Point; this enum has only these three.
    /// </summary>
    public enum LightType { Spot, Directional, Point }

    public enum LightmapBakeType { Mixed = 1, Baked = 2, Realtime = 4 }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public LightmapBakeType lightmapBakeType = LightmapBakeType.Realtime;
    }

    public class LightmapData
    {
        public Texture2D lightmapColor;
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
    }

    public class ReflectionProbe : Behaviour
    {
        public bool boxProjection;
        public Vector3 center;
        public Vector3 size = new Vector3(10, 10, 10);
        public int resolution = 128;
        public bool hdr = true;
        public Texture bakedTexture;

        public Bounds bounds => new Bounds(transform.position + center, size);
    }
}

namespace UnityEngine.Rendering
{
    public struct ReflectionProbeBlendInfo
    {
        public ReflectionProbe probe;
        public float weight;
    }
}
