/*
 * Accepts a reflection probe detect type component and returns true without reading or changing
 * it.
 */
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    public class HELReflectionProbeDetectTypeProvider
    {
        public static bool Provide(IHEOReflectionProbeDetectTypeComponent heoReflectionProbeDetectType)
        {
            return true;
        }
    }
}
