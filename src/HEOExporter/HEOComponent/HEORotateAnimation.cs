/*
 * A Unity component that hands itself to HELRotateAnimationProvider on Initialize and throws if
 * the provider returns false, which ends the export's component walk.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEORotateAnimation : MonoBehaviour, IHEORotateAnimationComponent
    {
        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELRotateAnimationProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEORotateAnimation - Failed to initialize.");
            }
        }
    }
}
