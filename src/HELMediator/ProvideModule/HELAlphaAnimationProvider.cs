/*
 * Accepts an alpha animation component and reports success without reading or changing it.
 */
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;
using HEMExporter.HEM;

namespace HELMediator.ProvideModule
{
    public class HELAlphaAnimationProvider
    {
        public static bool Provide(IHEOAlphaAnimationComponent heoAlphaAnimation)
        {
            return true;
        }
    }
}
