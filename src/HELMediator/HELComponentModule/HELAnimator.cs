/*
 * Animator wrapper that holds the exported node and its Unity GameObject. Initialize hands both to
 * HELAnimatorProvider and throws if the provider reports failure.
 */
using UnityEngine;

using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace HELMediator.HELComponentModule
{
    internal class HELAnimator : IHEOAnimatorComponent
    {
		    		    
	    private GameObject m_GameObject;
	    
	    public CHEOGameObject m_HEOGameObject { get; set; }
	    
	    /// <summary>
	    /// Each instance starts with its own empty storage.
	    /// </summary>
	    public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();
		
	    
		public HELAnimator( CHEOGameObject heoGameObject , GameObject gameObject )
		{
			this.m_HEOGameObject = heoGameObject;
			this.m_GameObject = gameObject;

		}
		
	    
	    public void Initialize()
	    {
	    	if ( !HELMediator.ProvideModule.HELAnimatorProvider.Provide( this , m_GameObject , m_HEOGameObject ) )
			{
	    		throw new System.Exception( "[Error] HEOAnimator - Failed to initialize." );
    		}
	    }
	}
}
