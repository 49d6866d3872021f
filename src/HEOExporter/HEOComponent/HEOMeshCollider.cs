/*
 * A Unity component that hands itself to HELMeshColliderProvider on Initialize and throws if that
 * returns false; each instance comes with a fresh InternalDataStorage.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOMeshCollider : MonoBehaviour, IHEOMeshColliderComponent
    {
        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELMeshColliderProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEOMeshCollider - Failed to initialize.");
            }
        }
    }
}
