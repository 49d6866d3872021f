using System.Collections.Generic;

namespace HEOExporter.HEO
{
    /// <summary>
    /// Keeps the values that a component gathers when it is initialized, by key.
    /// </summary>
    public class CHEOInternalDataStorage
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        // A value replaces an earlier one under the same key: a component may be initialized twice.
        public void Add<T>(string key, T value)
        {
            m_Values[key] = value;
        }

        // default(T) when there is none.
        public T Get<T>(string key)
        {
            return m_Values.TryGetValue(key, out var value) ? (T)value : default(T);
        }
    }
}
