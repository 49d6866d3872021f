/*
 * Provide returns true for any shadow component, unused.
 */
using HEOExporter.HEOComponent;

namespace HELMediator.ProvideModule
{
    public class HELShadowProvider
    {
    	public static bool Provide( IHEOShadowComponent heoShadow )
		{
	        return true;
		}
	}
}
