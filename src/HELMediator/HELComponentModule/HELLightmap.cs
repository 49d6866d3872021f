/*
 * Stateless lightmap component whose Initialize passes itself to HELLightmapProvider and throws an
 * exception if that call fails.
 */
using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace HELMediator.HELComponentModule
{
    internal class HELLightmap : IHEOLightmapComponent
    {
	    
	    
	    public void Initialize()
	    {
	    	if ( !HELMediator.ProvideModule.HELLightmapProvider.Provide( this ) )
			{
	    		throw new System.Exception( "[Error] HEOLightmap - Failed to initialize." );
    		}
	    }

	    
	    public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

	}
}
