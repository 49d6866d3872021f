/*
 * A Unity component that hands itself to HELShadowProvider on Initialize and throws when the
 * provider returns false.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOShadow : MonoBehaviour, IHEOShadowComponent
    {
        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELShadowProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEOShadow - Failed to initialize.");
            }
        }
    }
}
