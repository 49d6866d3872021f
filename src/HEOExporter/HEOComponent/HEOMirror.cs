/*
 * A Unity component that hands itself to HELMirrorProvider on Initialize and throws when the
 * provider returns false.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOMirror : MonoBehaviour, IHEOMirrorComponent
    {
        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELMirrorProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEOMirror - Failed to initialize.");
            }
        }
    }
}
