/*
 * A Unity component that hands itself to HELCylinderColliderProvider on Initialize and throws if
 * that returns false; the exception stops CHEOExporter's walk over the rest of the tree.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOCylinderCollider : MonoBehaviour, IHEOCylinderColliderComponent
    {
        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELCylinderColliderProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEOCylinderCollider - Failed to initialize.");
            }
        }
    }
}
