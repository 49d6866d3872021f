// Stand-in for the Unity engine (UnityEngine.dll): materials and shaders, in plain form. It is not Unity.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        private readonly (string name, ShaderPropertyType type)[] m_Properties;

        public Shader(string name, params (string name, ShaderPropertyType type)[] properties)
        {
            this.name = name;
            m_Properties = properties;
        }

        public int GetPropertyCount() => m_Properties.Length;

        public string GetPropertyName(int propertyIndex) => m_Properties[propertyIndex].name;

        public ShaderPropertyType GetPropertyType(int propertyIndex) => m_Properties[propertyIndex].type;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public string[] shaderKeywords { get; set; } = new string[0];

        public bool IsKeywordEnabled(string keyword) => shaderKeywords.Contains(keyword);

        public Color GetColor(string name) => Get<Color>(name);

        public void SetColor(string name, Color value) => m_Values[name] = value;

        public Vector4 GetVector(string name) => Get<Vector4>(name);

        public void SetVector(string name, Vector4 value) => m_Values[name] = value;

        public float GetFloat(string name) => Get<float>(name);

        public void SetFloat(string name, float value) => m_Values[name] = value;

        public int GetInt(string name) => Get<int>(name);

        public void SetInt(string name, int value) => m_Values[name] = value;

        public Texture GetTexture(string name) => Get<Texture>(name);

        public void SetTexture(string name, Texture value) => m_Values[name] = value;

        public Vector2 GetTextureScale(string name) => Get(name + " scale", new Vector2(1, 1));

        public void SetTextureScale(string name, Vector2 value) => m_Values[name + " scale"] = value;

        public Vector2 GetTextureOffset(string name) => Get<Vector2>(name + " offset");

        public void SetTextureOffset(string name, Vector2 value) => m_Values[name + " offset"] = value;

        /// <summary>
        /// A property never set, or set through another getter's type, reads as default(T) or the
        /// given fallback, so an unset color is transparent black; Unity returns the shader's
        /// default value for a property the shader declares.
        /// </summary>
        private T Get<T>(string name, T fallback = default) => m_Values.TryGetValue(name, out var value) && value is T t ? t : fallback;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
}
