/*
 * Accepts a Draco component and returns true without touching its data.
 */
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    public class HELDracoProvider
    {
        public static bool Provide(IHEODracoComponent heoDraco)
        {
            return true;
        }
    }
}
