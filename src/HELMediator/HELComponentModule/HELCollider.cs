/*
 * Collider settings component that exposes its serialized public fields through interface
 * properties of the same meaning. Initialize passes itself and the stored GameObject to
 * HELColliderProvider and throws when that returns false. The Header and Range attributes only
 * shape the Unity inspector.
 */
using UnityEngine;

using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace HELMediator.HELComponentModule
{
    internal class HELCollider : IHEOColliderComponent
    {
		
	    /// <summary>
	    /// Each m_ property reads and writes the public field just above it, with no checks.
	    /// </summary>
	    public EHEOColliderType colliderType;
	    
	    public EHEOColliderType m_ColliderType { get { return colliderType; } set { colliderType = value; } }
	    
	    public EHEOColliderTarget colliderTarget = (EHEOColliderTarget)(-1);
	    
	    public EHEOColliderTarget m_ColliderTarget { get { return colliderTarget; } set { colliderTarget = value; } }
	    
		[Header("Physics")]
		public bool usePhysics;
	    
	    public bool m_UsePhysics { get { return usePhysics; } set { usePhysics = value; } }
	    
		public bool Fixed;
	    
	    public bool m_Fixed { get { return Fixed; } set { Fixed = value; } }
	    
	    public bool EnableBody = true;
	    
	    public bool m_EnableBody { get { return EnableBody; } set { EnableBody = value; } }
	    
	    public float mass = 1.0f;
	    
	    public float m_Mass { get { return mass; } set { mass = value; } }
	    
	    public float restitution = 1.0f;
	    
	    public float m_Restitution { get { return restitution; } set { restitution = value; } }
	    
	
		[Header("ExtrudeParam")]
		public bool AllowCrossOver;
	    
	    public bool m_AllowCrossOver { get { return AllowCrossOver; } set { AllowCrossOver = value; } }
	    
	    /// <summary>
	    /// Range limits only the inspector slider. m_CrossOverRate can still be set outside 0 to 1
	    /// from code.
	    /// </summary>
	    [Range(0.0f, 1.0f)]
		public float CrossOverRate = 1.0f;
	    
	    public float m_CrossOverRate { get { return CrossOverRate; } set { CrossOverRate = value; } }
	    
		public float ExtrudeSpeed = 1.0f;
	    
	    public float m_ExtrudeSpeed { get { return ExtrudeSpeed; } set { ExtrudeSpeed = value; } }
	    
	    /// <summary>
	    /// The default here and on colliderTarget are set by casting integer values to the enums.
	    /// </summary>
	    public EHEOGroundingDetectionMode GroundingDetection = (EHEOGroundingDetectionMode)(1);
	    
	    public EHEOGroundingDetectionMode m_GroundingDetection { get { return GroundingDetection; } set { GroundingDetection = value; } }
	    
	    public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

		    
		private GameObject m_GameObject;
		
		    
		/// <summary>
		/// Only the GameObject is stored. The other settings keep their field defaults until
		/// changed.
		/// </summary>
		public HELCollider( GameObject gameObject )
		{
			this.m_GameObject = gameObject;
		}
		
	
	    
	    public void Initialize()
	    {
	    	if ( !HELMediator.ProvideModule.HELColliderProvider.Provide( this , m_GameObject ) )
			{
	    		throw new System.Exception( "[Error] HEOCollider - Failed to initialize." );
    		}
	    }
	    
	}
}
