/*
 * A Unity component that hands itself to HELLODLevelProvider on Initialize and throws when the
 * provider reports failure.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOLODLevel : MonoBehaviour, IHEOLODLevelComponent
    {
        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELLODLevelProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEOLODLevel - Failed to initialize.");
            }
        }
    }
}
