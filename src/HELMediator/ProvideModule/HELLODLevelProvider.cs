/*
 * Accepts a LOD level component and returns true without reading or changing it.
 */
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    public class HELLODLevelProvider
    {
        public static bool Provide(IHEOLODLevelComponent heoLODLevel)
        {
            return true;
        }
    }
}
