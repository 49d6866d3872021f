// Stand-in for the Unity engine (UnityEngine.dll, Unity.Collections): the log, inspector attributes,
// vertex attributes and native arrays, in plain form. It is not Unity.
using System;

namespace UnityEngine
{
    // Writes to the console.
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);

        /// <summary>
        /// Warnings and errors go to the console as plain lines with no level or stack trace,
        /// unlike Unity's console.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine(message);

        public static void LogErrorFormat(string format, params object[] args) => Console.WriteLine(format, args);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum VertexAttribute
    {
        Position, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7,
        BlendWeight, BlendIndices,
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        private readonly T[] m_Array;

        public NativeArray(T[] array)
        {
            m_Array = (T[])array.Clone();
        }

        public T[] ToArray() => (T[])m_Array.Clone();
    }
}
