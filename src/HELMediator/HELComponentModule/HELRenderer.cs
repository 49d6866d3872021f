/*
 * Renderer component that links a GameObject to the mesh used for its vertex data. Initialize must
 * run first: it passes m_Mesh by reference so HELRendererProvider can fill it. CreateVertexBuffer
 * then adds missing normals and tangents when a material needs them and builds either a
 * Draco-compressed or a plain buffer. Blend shape deltas are read through the provider from the
 * GameObject.
 */
using System.Numerics;
using System.Threading.Tasks;
using System.Collections.Generic;

using UnityEngine;

using HEOExporter.Common;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace HELMediator.HELComponentModule
{
    internal class HELRenderer : IHEORendererComponent
    {

		    
		private GameObject m_GameObject;

		    
		/// <summary>
		/// Passed through to the provider together with the node's GameObject.
		/// </summary>
		private GameObject m_ExportRootObject;
		
		    
		private Mesh m_Mesh;

	    
	    public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();
		
		    
		public HELRenderer( GameObject gameObject , GameObject exportRoot )
		{
			this.m_GameObject = gameObject;
			this.m_ExportRootObject = exportRoot;
			

		}
		
	
	    
	    public void Initialize()
	    {
	    	if ( !HELMediator.ProvideModule.HELRendererProvider.Provide( this , m_GameObject , m_ExportRootObject , ref m_Mesh ) )
			{
	    		throw new System.Exception( "[Error] HELRenderer - Failed to initialize." );
    		}
	    }
	    

	    
	    /// <summary>
	    /// Tangent preparation is skipped when m_Mesh or HEOMaterials is null. It is also skipped
	    /// when the submesh count differs from the material count, for example 3 submeshes with 2
	    /// materials. It edits m_Mesh in place.
	    /// </summary>
	    public async Task<HELVertexBuffer> CreateVertexBuffer( HEODracoSettings heoDracoSettings , List<int> BoneTable , bool isHuman , CHEONodeList heoNodeList , int SelfNodeIndex , CHEOMaterial[] HEOMaterials )
	    {
	    	if ( m_Mesh != null && HEOMaterials != null )
	    	{
	    		bool isUseTangents = false;
	    		
	    		int subMeshCount = m_Mesh.subMeshCount;
		    	if ( subMeshCount == HEOMaterials.Length )
		    	{
			    	for ( int i = 0; i < subMeshCount; i++ )
			    	{
				    	CHEOMaterial heoMaterial = HEOMaterials[ i ];
				    	if ( heoMaterial == null )
				    	{
				    		continue;
				    	}
				    	else if ( heoMaterial.IsUseCustomShader() || heoMaterial.IsEnabledBumpMap() )
				    	{
				    		isUseTangents = true;
				    		break;
				    	}
				    }
		    	}
		    	
	    		if ( isUseTangents )
	    		{
	    			// Normals are filled first because Unity's RecalculateTangents works from the
	    			// mesh normals. Existing normals or tangents are never replaced.
	    			if ( m_Mesh.normals.Length == 0 )
	    			{
			    		m_Mesh.RecalculateNormals();
					}
				    
		    		if ( m_Mesh.tangents.Length == 0 )
	    			{
		    			m_Mesh.RecalculateTangents();
					}
				}
			}
	    	
	    	HELVertexBuffer vertexBuffer = null;
	    	
	    	if ( heoDracoSettings.Enabled )
	    	{
	    		vertexBuffer = await HELMediator.ProvideModule.HELRendererProvider.CreateDracoVertexBuffer( m_Mesh , BoneTable , isHuman , heoNodeList , SelfNodeIndex , heoDracoSettings );
	    	}
	    	else
	    	{
	    		vertexBuffer = HELMediator.ProvideModule.HELRendererProvider.CreateVertexBuffer( m_Mesh );
	    	}
	    	
	    	return vertexBuffer;
	    }
	    
	    
	    /// <summary>
	    /// The caller's arrays are passed unchanged to the provider, together with the stored
	    /// GameObject.
	    /// </summary>
	    public bool GetBlendShapeFrameVertices( int shapeIndex , int frameIndex , System.Numerics.Vector3[] deltaVertices , System.Numerics.Vector3[] deltaNormals , System.Numerics.Vector3[] deltaTangents )
	    {
	    	return HELMediator.ProvideModule.HELRendererProvider.GetBlendShapeFrameVertices( m_GameObject , shapeIndex , frameIndex , deltaVertices , deltaNormals , deltaTangents );
	    }
	}
}
