/*
 * A Unity component whose Initialize passes itself and its material field to
 * HELCustomShaderProvider and throws when the provider returns false; material is passed as it
 * stands, null if never assigned.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOCustomShader : MonoBehaviour, IHEOCustomShaderComponent
    {
        // The material that uses the custom shader.
        public Material material;

        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELCustomShaderProvider.Provide(this, material))
            {
                throw new System.Exception("[Error] HEOCustomShader - Failed to initialize.");
            }
        }
    }
}
