/*
 * Accepts a mesh collider component and returns true without reading or changing it.
 */
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    public class HELMeshColliderProvider
    {
        public static bool Provide(IHEOMeshColliderComponent heoMeshCollider)
        {
            return true;
        }
    }
}
