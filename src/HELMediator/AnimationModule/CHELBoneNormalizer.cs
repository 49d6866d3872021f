/*
 * Prepares a skinned or static model hierarchy for export by renaming duplicate bone names and by
 * flattening every node to world position with identity rotation and unit scale. RenameSameBone
 * changes names only: it collects bones from every SkinnedMeshRenderer below the root's children,
 * then gives each later holder of a repeated name a numeric suffix. Execute makes three recursive
 * passes over the root's children, and their order matters. The first pass records each node's
 * world translation and bakes its rotation and scale into a cloned mesh. The second pass resets
 * the transforms. The third pass rebuilds bind poses from the reset bones.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

namespace HELMediator.AnimationModule
{
    internal class CHELBoneNormalizer
    {
		
		/// <summary>
		/// Returns true only if at least one bone was renamed. It returns false for a null root or
		/// when every bone name is unique. The root itself is never scanned, only its descendants.
		/// </summary>
		public static bool RenameSameBone( GameObject exportRoot )
		{
	        if ( exportRoot == null )
	        {
	        	return false;
	        }
	        
		    var BoneTable = new List<(string name , Transform transform)>();
		    for ( int i = 0; i < exportRoot.transform.childCount; i++ )
		    {
		       	Transform child = exportRoot.transform.GetChild( i );
		       	if ( child == null )
		       	{
		       		continue;
		       	}
		    
		        MakeBoneTable( child , ref BoneTable );
		    }
		    
		    var SameNameBones = new Dictionary<string , List<Transform>>();
	        var NameTable = new List<string>();
		    FindSameNameBone( BoneTable , ref NameTable , ref SameNameBones );
		    
	        if ( SameNameBones.Count == 0 )
	        {
	        	return false;
	        }
	        
	        foreach ( var pair in SameNameBones )
	        {
	            for ( int i = 0; i < pair.Value.Count; i++ )
	            {
	                Transform Dstnode = pair.Value[ i ];
	                // The first transform seen with a name keeps it and is not in the list, so
	                // three distinct bones named Hip end up as Hip, Hip_1 and Hip_2.
	                Dstnode.name = Dstnode.name + "_" + ( i + 1 ).ToString();
	            }
	        }
	        
	        return true;
		}

		
		
		
		
		/// <summary>
		/// Returns false on the first failing node, leaving any changes already made in place. All
		/// translations must be captured before the second pass moves anything, and bind poses are
		/// only valid once every bone has been reset.
		/// </summary>
		public static bool Execute( GameObject exportRoot )
		{
	        if ( exportRoot == null )
	        {
	        	return false;
	        }
	        
	        var IDTranslateMap = new Dictionary<int , Vector3>();
		    for ( int i = 0; i < exportRoot.transform.childCount; i++ )
		    {
		       	Transform child = exportRoot.transform.GetChild( i );
		       	if ( child == null )
		       	{
		       		continue;
		       	}

	            
	            if ( !CalcNormalizedTransform( child , ref IDTranslateMap ) )
		       	{
		       		return false;
		       	}
		    }

		    
		    
		    for ( int i = 0; i < exportRoot.transform.childCount; i++ )
		    {
		       	Transform child = exportRoot.transform.GetChild( i );
		       	if ( child == null )
		       	{
		       		continue;
		       	}
		       	
		       	
	            if ( !AssignNormWorldMat( child , IDTranslateMap ) )
		       	{
		       		return false;
		       	}
		    }

		    
		    
		    for ( int i = 0; i < exportRoot.transform.childCount; i++ )
		    {
		       	Transform child = exportRoot.transform.GetChild( i );
		       	if ( child == null )
		       	{
		       		continue;
		       	}
		    	
		    	
		    	if ( !ReCalcBindposes( child ) )
		       	{
		       		return false;
		       	}
		    }
			
			
		    return true;
		}
		
		/// <summary>
		/// The tuple check removes a bone listed by several renderers only when both its name and
		/// its Transform match. Two different transforms sharing a name both stay in the table.
		/// </summary>
		private static void MakeBoneTable( Transform node , ref List<(string name , Transform transform)> BoneTable )
		{
	        if ( node == null )
	        {
	        	return;
	        }
	        
		    var skinRenderer = node.GetComponent<SkinnedMeshRenderer>();
		    if ( skinRenderer != null )
		    {
		        foreach ( var bone in skinRenderer.bones )
		        {
		        	var nameTuple = ( bone.name, bone );
		            if ( !BoneTable.Contains( nameTuple ) )
		            {
		                BoneTable.Add( nameTuple );
		            }
		        }
		    }

		    for ( int i = 0; i < node.transform.childCount; i++ )
		    {
		       	Transform child = node.transform.GetChild( i );
		    	if ( child == null )
		    	{
		    		continue;
		    	}
		    
		        MakeBoneTable( child , ref BoneTable );
		    }
		}
		
		/// <summary>
		/// NameTable holds the first occurrence of each name. SameNameBones receives only the
		/// second and later occurrences, in table order.
		/// </summary>
		private static void FindSameNameBone( List<(string name , Transform transform)> BoneTable , ref List<string> NameTable , ref Dictionary<string , List<Transform>> SameNameBones )
		{
	    	foreach ( var tuple in BoneTable )
	    	{
	        	string boneName = tuple.name;
	        	Transform transform = tuple.transform;
	        	
	        	if ( NameTable.Contains( boneName ) )
	        	{
	        		if ( !SameNameBones.ContainsKey( boneName ) )
	                {
	                    SameNameBones.Add( boneName , new List<Transform>() );
	                }
	                SameNameBones[ boneName ].Add( transform );
	        	}
	        	else
	        	{
	            	NameTable.Add( boneName );
	        	}
	    	}
		}
		
		/// <summary>
		/// Recurses depth first and records every visited node, even ones without a mesh, so the
		/// second pass can place it. The mesh is cloned before deforming so the shared asset is not
		/// edited.
		/// </summary>
		private static bool CalcNormalizedTransform( Transform node , ref Dictionary<int , Vector3> IDTranslateMap )
		{
			if ( node == null )
			{
				return false;
			}
			
            Matrix4x4 m = node.localToWorldMatrix;
            // Column 3 of localToWorldMatrix is the node's world position. translatePosInv
            // subtracts it.
            var translate = new Vector3( m[ 0 , 3 ] , m[ 1 , 3 ] , m[ 2 , 3 ] );
            var translatePosInv = Matrix4x4.Translate( translate ).inverse;
            IDTranslateMap[ node.GetInstanceID() ] = translate;
			
		    var skin = node.GetComponent<SkinnedMeshRenderer>();
		    var mr = node.GetComponent<MeshRenderer>();
		    var mf = node.GetComponent<MeshFilter>();
		    
		    if ( skin != null && skin.sharedMesh != null )
		    {
		        skin.sharedMesh = GameObject.Instantiate( skin.sharedMesh );
		        var bakedMesh = new Mesh();
		        // The skinned branch takes the currently posed vertices from BakeMesh, then only
		        // moves them by the negative world position.
		        skin.BakeMesh( bakedMesh );
		        
		        if ( !DeformMesh( skin.sharedMesh , bakedMesh , translatePosInv ) )
		        {
		        	return false;
		        }
		    }
		    else if ( mr != null && mf != null )
		    {
		        mf.sharedMesh = GameObject.Instantiate( mf.sharedMesh );
		        // translatePosInv * m keeps rotation and scale but drops translation. For example,
		        // a node at world (2,0,0) with scale 2 maps vertex (1,0,0) to (4,0,0), then to
		        // (2,0,0). After reset, (2,0,0) plus the node's position is again (4,0,0).
		        if ( !DeformMesh( mf.sharedMesh , null , translatePosInv * m ) )
		        {
		        	return false;
		        }
		    }

		    for ( int i = 0; i < node.childCount; i++ )
		    {
		       	var child = node.GetChild( i );
		    	if ( child == null )
		    	{
		    		continue;
		    	}
		    	
		        if ( !CalcNormalizedTransform( child , ref IDTranslateMap ) )
		        {
		        	return false;
		        }
		    }
		    
		    return true;
		}
		
		/// <summary>
		/// Returns false only for a null destination mesh. Mesh arrays are copies, so each edited
		/// array is assigned back.
		/// </summary>
		private static bool DeformMesh( Mesh DstMesh , Mesh bakedMesh , Matrix4x4 DeformedMat )
		{
	        if ( DstMesh == null )
	        {
	        	return false;
	        }
	        
		    if ( bakedMesh != null )
		    {
		        if ( bakedMesh.vertices != null && bakedMesh.vertices.Length != 0 ) DstMesh.vertices = bakedMesh.vertices;
		        // Normals and tangents are recalculated from the copied baked vertices rather than
		        // copied. They are recalculated only when the baked mesh has them.
		        if ( bakedMesh.normals != null && bakedMesh.normals.Length != 0 ) DstMesh.RecalculateNormals();
		        if ( bakedMesh.tangents != null && bakedMesh.tangents.Length != 0 ) DstMesh.RecalculateTangents();
		    }
	        
	        Vector3[] vertices = DstMesh.vertices;
	        Vector3[] normals = DstMesh.normals;
	        Vector4[] tangents = DstMesh.tangents;
		    if ( vertices != null )
		    {
		        for ( int i = 0; i < vertices.Length; i++ )
		        {
		            vertices[ i ] = DeformedMat.MultiplyPoint( vertices[ i ] );
		        }
		        DstMesh.vertices = vertices;
		    }
		    if ( normals != null )
		    {
		        for ( int i = 0; i < normals.Length; i++ )
		        {
		            normals[ i ] = DeformedMat.MultiplyVector( normals[ i ] ).normalized;
		        }
		        DstMesh.normals = normals;
		    }
		    if ( tangents != null )
		    {
		        for ( int i = 0; i < tangents.Length; i++ )
		        {
		            var m = DeformedMat.MultiplyVector( tangents[ i ] ).normalized;
		            // The w component, which holds tangent handedness, is kept unchanged. Only the
		            // direction is transformed and renormalized.
		            tangents[ i ] = new Vector4( m.x , m.y , m.z , tangents[ i ].w );
		        }
		        DstMesh.tangents = tangents;
		    }
		    
		    return true;
		}
		
		/// <summary>
		/// Pre-order traversal normalizes a parent before its children. A child's unit localScale
		/// therefore gives unit world scale, and its world position is set after the parent has
		/// stopped moving.
		/// </summary>
		private static bool AssignNormWorldMat( Transform node , Dictionary<int , Vector3> IDTranslateMap )
		{
			if ( node == null )
			{
				return false;
			}

		    if ( IDTranslateMap.TryGetValue( node.GetInstanceID() , out Vector3 outPos ) )
		    {
				node.position = outPos;
				node.rotation = Quaternion.identity;
				node.localScale = Vector3.one;
			}
			
		    for ( int i = 0; i < node.childCount; i++ )
		    {
		       	var child = node.GetChild( i );
		    	if ( child == null )
		    	{
		    		continue;
		    	}
		    	
		        if ( !AssignNormWorldMat( child , IDTranslateMap ) )
		        {
		        	return false;
		        }
		    }
		    
		    return true;
		}

		private static bool ReCalcBindposes( Transform node )
		{
			if ( node == null )
			{
				return false;
			}
			
		    var skinRenderer = node.GetComponent<SkinnedMeshRenderer>();
		    if ( skinRenderer != null && skinRenderer.sharedMesh != null )
		    {
	            var rootBone = skinRenderer.rootBone;
		        if ( rootBone == null )
		        {
		        	return false;
		        }
		        
		        var bindMats = new Matrix4x4[ skinRenderer.bones.Length ];
		        for ( int i = 0; i < skinRenderer.bones.Length; i++ )
		        {
		            var bone = skinRenderer.bones[ i ];
		            // With world matrices R for the root bone and B for a bone, this is (R⁻¹·B)⁻¹
		            // = B⁻¹·R. It writes into the mesh cloned by the first pass.
		            bindMats[ i ] = ( rootBone.localToWorldMatrix.inverse * bone.localToWorldMatrix ).inverse;
		        }
		        skinRenderer.sharedMesh.bindposes = bindMats;
		    }

		    for ( int i = 0; i < node.transform.childCount; i++ )
		    {
		       	Transform child = node.transform.GetChild( i );
		    	if ( child == null )
		    	{
		    		continue;
		    	}
		    
		        if ( !ReCalcBindposes( child ) )
		        {
		        	return false;
		        }
		    }
		    
		    return true;
		}
	}
}
