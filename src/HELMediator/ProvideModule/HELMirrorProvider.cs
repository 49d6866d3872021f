/*
 * Accepts a mirror component and returns true without touching its data.
 */
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    public class HELMirrorProvider
    {
        public static bool Provide(IHEOMirrorComponent heoMirror)
        {
            return true;
        }
    }
}
