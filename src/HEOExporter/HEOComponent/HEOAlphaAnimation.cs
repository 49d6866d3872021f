/*
 * A Unity component that, on Initialize, hands itself to HELAlphaAnimationProvider and throws if
 * the provider returns false; each instance starts with its own empty InternalDataStorage.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOAlphaAnimation : MonoBehaviour, IHEOAlphaAnimationComponent
    {
        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELAlphaAnimationProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEOAlphaAnimation - Failed to initialize.");
            }
        }
    }
}
