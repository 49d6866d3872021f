/*
 * Accepts a cylinder collider component and returns true without reading or changing it.
 */
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    public class HELCylinderColliderProvider
    {
        public static bool Provide(IHEOCylinderColliderComponent heoCylinderCollider)
        {
            return true;
        }
    }
}
