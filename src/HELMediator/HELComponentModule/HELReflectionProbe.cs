/*
 * Wraps one Unity ReflectionProbe. Initialize hands the probe to HELReflectionProbeProvider and
 * throws if that fails. GetPNGBinaryList returns the provider's encoded images for the same probe,
 * one byte array per entry.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace HELMediator.HELComponentModule
{
    internal class HELReflectionProbe : IHEOReflectionProbeComponent
    {

		    
		private ReflectionProbe m_ReflectionProbe;
		
	    
	    public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();
		
		    
		public HELReflectionProbe( ReflectionProbe reflectionProbe )
		{
			this.m_ReflectionProbe = reflectionProbe;
		}
		
	
	    
	    public void Initialize()
	    {
	    	if ( !HELMediator.ProvideModule.HELReflectionProbeProvider.Provide( this , m_ReflectionProbe ) )
			{
	    		throw new System.Exception( "[Error] HELReflectionProbe - Failed to initialize." );
    		}
	    }
	    
	    public List<byte[]> GetPNGBinaryList()
	    {
	    	return HELMediator.ProvideModule.HELReflectionProbeProvider.GetPNGBinaryList( m_ReflectionProbe );
	    }
		
	}
}
