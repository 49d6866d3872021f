/*
 * A Unity component carrying a reflection-probe detection choice; Initialize hands itself to
 * HELReflectionProbeDetectTypeProvider and throws on a false result.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOReflectionProbeDetectType : MonoBehaviour, IHEOReflectionProbeDetectTypeComponent
    {
        public EHEOReflectionProbeDetectType ObjectType;

        /// <summary>
        /// Forwards the serialized field to satisfy the interface; left unset, it reads
        /// HEO_REFLECTION_PROBE_DETECT_TYPE_DEFAULT, the enum's 0.
        /// </summary>
        public EHEOReflectionProbeDetectType m_ObjectType => ObjectType;

        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELReflectionProbeDetectTypeProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEOReflectionProbeDetectType - Failed to initialize.");
            }
        }
    }
}
