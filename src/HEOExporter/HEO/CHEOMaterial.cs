/*
 * A material record holding its instance id, name and shader name, with separate name-keyed tables
 * for colors, vectors, floats, ints, texture scales and offsets, 2D and cube textures, and shader
 * keywords. Each Add method writes through the dictionary indexer, so adding a name twice keeps
 * only the last value instead of throwing. GetShaderType classifies by the exact shader name, and
 * IsEnabledBumpMap only asks whether a 2D texture was added under _BumpMap. Colors and vectors are
 * System.Numerics values.
 */
using System.Collections.Generic;
using System.Numerics;
using HEOExporter.Interface;

namespace HEOExporter.HEO
{
    /// <summary>
    /// Numbered by position: STANDARD is 0, VCC_STANDARD 1 and OTHER 2; the texture enums below
    /// likewise start at 0.
    /// </summary>
    public enum EHEOShaderType
    {
        HEO_SHADER_STANDARD,
        HEO_SHADER_VCC_STANDARD,
        HEO_SHADER_OTHER,
    }

    public enum EHEOTextureShape
    {
        HEO_TEXTURE_SHAPE_2D,
        HEO_TEXTURE_SHAPE_CUBE,
    }

    public enum EHEOTextureWrapMode
    {
        HEO_TEXTURE_WRAP_MODE_CLAMP,
        HEO_TEXTURE_WRAP_MODE_REPEAT,
    }

    /// <summary>
    /// Keeps a material's properties by name.
    /// </summary>
    public class CHEOMaterial
    {
        public int InstanceID { get; }
        public string Name { get; }
        public string ShaderName { get; }
        public Dictionary<string, Vector4> ColorProperties { get; } = new Dictionary<string, Vector4>();
        public Dictionary<string, Vector4> VectorProperties { get; } = new Dictionary<string, Vector4>();
        public Dictionary<string, float> FloatProperties { get; } = new Dictionary<string, float>();
        public Dictionary<string, int> IntProperties { get; } = new Dictionary<string, int>();
        public Dictionary<string, Vector2> TexScaleProperties { get; } = new Dictionary<string, Vector2>();
        public Dictionary<string, Vector2> TexOffsetProperties { get; } = new Dictionary<string, Vector2>();
        public Dictionary<string, CHEOTexture> Texture2Ds { get; } = new Dictionary<string, CHEOTexture>();
        public Dictionary<string, CHEOTexture> TextureCubes { get; } = new Dictionary<string, CHEOTexture>();
        public Dictionary<string, bool> ShaderKeywords { get; } = new Dictionary<string, bool>();

        /// <summary>
        /// False until SetUseCustomShader is called; it is independent of ShaderName and of
        /// GetShaderType.
        /// </summary>
        private bool m_UseCustomShader;

        public CHEOMaterial(int instanceId, string name, string shaderName)
        {
            InstanceID = instanceId;
            Name = name;
            ShaderName = shaderName;
        }

        /// <summary>
        /// The tables are also exposed as properties that return the dictionaries themselves, so
        /// entries can be changed without these methods.
        /// </summary>
        public void AddColorProperty(string name, Vector4 color) => ColorProperties[name] = color;

        public void AddVectorProperty(string name, Vector4 vector) => VectorProperties[name] = vector;

        public void AddFloatProperty(string name, float value) => FloatProperties[name] = value;

        public void AddIntProperty(string name, int value) => IntProperties[name] = value;

        public void AddTexScaleProperty(string name, Vector2 scale) => TexScaleProperties[name] = scale;

        public void AddTexOffseProperty(string name, Vector2 offset) => TexOffsetProperties[name] = offset;

        public void AddTexture2D(string name, CHEOTexture texture) => Texture2Ds[name] = texture;

        public void AddTextureCube(string name, CHEOTexture texture) => TextureCubes[name] = texture;

        public void AddShaderKeyward(string keyword, bool enabled) => ShaderKeywords[keyword] = enabled;

        public void SetUseCustomShader(bool useCustomShader) => m_UseCustomShader = useCustomShader;

        public bool IsUseCustomShader() => m_UseCustomShader;

        /// <summary>
        /// True as soon as the key exists, even if the texture stored under it is null.
        /// </summary>
        public bool IsEnabledBumpMap() => Texture2Ds.ContainsKey("_BumpMap");

        /// <summary>
        /// The switch is exact and case-sensitive. Standard gives HEO_SHADER_STANDARD and
        /// VCC/Standard gives HEO_SHADER_VCC_STANDARD, while standard, a name with extra text, or a
        /// null ShaderName falls to HEO_SHADER_OTHER.
        /// </summary>
        public EHEOShaderType GetShaderType()
        {
            switch (ShaderName)
            {
                case "Standard":
                    return EHEOShaderType.HEO_SHADER_STANDARD;
                case "VCC/Standard":
                    return EHEOShaderType.HEO_SHADER_VCC_STANDARD;
                default:
                    return EHEOShaderType.HEO_SHADER_OTHER;
            }
        }
    }

    /// <summary>
    /// A texture; data is null for a 2D texture and the cube map's faces for a cube map.
    /// </summary>
    public class CHEOTexture
    {
        public EHEOTextureShape Shape { get; }
        public string Path { get; }
        public EHEOTextureWrapMode WrapMode { get; }
        public IHEOTextureData Data { get; }

        public CHEOTexture(EHEOTextureShape shape, string path, EHEOTextureWrapMode wrapMode, IHEOTextureData data)
        {
            Shape = shape;
            Path = path;
            WrapMode = wrapMode;
            Data = data;
        }
    }
}
