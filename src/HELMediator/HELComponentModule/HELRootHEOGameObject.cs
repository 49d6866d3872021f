/*
 * Builds the exported node tree for a Unity hierarchy. Create can rename duplicate bones on the
 * source itself. It can also normalize bones on a temporary copy when a bone is rotated or scaled
 * and the settings allow it. It then converts the chosen hierarchy with FindNode and adds a
 * lightmap component, plus an animator component when the root has Animator or Animation. The
 * temporary copy is kept until CHEOExporter.OnExported fires, because components built by FindNode
 * still refer to its objects.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using UnityEngine;

using HEOExporter;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;

using HELMediator.AnimationModule;

namespace HELMediator.HELComponentModule
{
    public class HELRootHEOGameObject
    {

		    
		/// <summary>
		/// With null settings, neither renaming nor normalization runs and the original hierarchy
		/// is exported.
		/// </summary>
		public async static Task<CHEOGameObject> Create( GameObject exportRoot , HEODracoSettings globalDracoSettings , HEOExportSettings settings = null )
		{
			GameObject Target = exportRoot;

			if ( settings != null )
			{
				if ( settings.RenameBonesWithSameName )
				{
					// Renaming edits the original hierarchy, not a copy.
					if ( CHELBoneNormalizer.RenameSameBone( Target ) )
					{
			        	Debug.Log( "[HEOExporter] Automatically renamed bones with the same name." );
			        }
				}
			}
			
			bool DeformExecuted = false;
			if ( IsNeedNormalizedBone( Target ) )
			{
				if ( settings != null && settings.NormalizedBone )
				{
	            	// Normalization rewrites meshes and transforms, so it runs on a clone. On
	            	// failure the clone is destroyed and export falls back to the untouched
	            	// original.
	            	Target = GameObject.Instantiate( Target );
		            if ( !CHELBoneNormalizer.Execute( Target ) )
		            {
			            GameObject.DestroyImmediate( Target );
			            Target = exportRoot;
		            	Debug.LogError( "[Error] Failed to Bone Normalization." );
	        	    }
		            else
		            {
			            Debug.Log( "[HEOExporter] Bone normalization was executed automatically." );
			            
			            DeformExecuted = true;
		            }
				}
			}
            
            CHEOGameObject heoRootObject = await FindNode( Target , Target , globalDracoSettings );





			HELLightmap heoLightmap = new HELLightmap();
			heoRootObject.AddHEOComponent( heoLightmap );
			
			
			

			if ( Target.GetComponent<Animator>() != null || Target.GetComponent<Animation>() != null )
		    {
		    	HELAnimator heoAnimator = new HELAnimator( heoRootObject , Target );
		    	heoRootObject.AddHEOComponent( heoAnimator );
		    }
		    

            
            if ( DeformExecuted )
            {
	            if (Target != null)
	            {
		            // The handler is added on each successful normalization and destroys the clone
		            // only after export finishes.
		            CHEOExporter.OnExported += () =>
		            {
			            GameObject.DestroyImmediate( Target );
		            };
	            }
            }
			
			return heoRootObject;
		}
		
		    
		/// <summary>
		/// Recursive, depth first, awaiting each child in index order so child order matches the
		/// hierarchy. A node's own Draco component overrides the settings only for that node,
		/// because children are called with the global settings again.
		/// </summary>
		private async static Task<CHEOGameObject> FindNode( GameObject gameObject , GameObject exportRoot , HEODracoSettings globalHEODracoSettings )
		{
			HEODracoSettings heoDracoSettings = globalHEODracoSettings;
            IHEODracoComponent heoDraco = gameObject.GetComponent(typeof( IHEODracoComponent )) as IHEODracoComponent;
            if ( heoDraco != null )
            {
            	heoDracoSettings = new HEODracoSettings( heoDraco.Enabled , heoDraco.PositionQuantization , heoDraco.NormalQuantization , heoDraco.TexCoordQuantization , heoDraco.ColorQuantization );
			}
			
			Transform trans = gameObject.transform;

			HEOExporter.Common.HELTransform transform = new HEOExporter.Common.HELTransform(new System.Numerics.Vector3( trans.localPosition.x , trans.localPosition.y , trans.localPosition.z ) , new System.Numerics.Quaternion( trans.localRotation.x , trans.localRotation.y , trans.localRotation.z , trans.localRotation.w ) , new System.Numerics.Vector3( trans.localScale.x , trans.localScale.y , trans.localScale.z ) ,  gameObject.GetInstanceID() );
			
			CHEOGameObject heoGameObject = new CHEOGameObject( transform , gameObject.activeInHierarchy , gameObject.name );
			
			// An existing collider component on the GameObject is only given settings here and is
			// added in the IHEOComponent loop below. A newly created HELCollider is added
			// directly, since it is not a Unity component.
			if ( gameObject.GetComponent<Collider>() != null )
			{
				IHEOColliderComponent heoCollider = gameObject.GetComponent(typeof( IHEOColliderComponent )) as IHEOColliderComponent;
				if ( heoCollider == null )
				{
		        	heoCollider = new HELCollider( gameObject );
		        	heoCollider.InternalDataStorage.Add<HEODracoSettings>( "HEODracoSettings" , heoDracoSettings );
		        	heoGameObject.AddHEOComponent( heoCollider );
			    }
			    else
			    {
		        	heoCollider.InternalDataStorage.Add<HEODracoSettings>( "HEODracoSettings" , heoDracoSettings );
				}
				await HELMediator.ProvideModule.HELColliderProvider.ProvideAsync( heoCollider , gameObject );
			}
			
			// Custom shader components are initialized before the renderer component is created
			// for the same node.
			foreach ( Component component in gameObject.GetComponents(typeof( IHEOCustomShaderComponent )) ) 
			{
				IHEOCustomShaderComponent heoCustomShader = (IHEOCustomShaderComponent)component;
				heoCustomShader.Initialize();
			}
			
			
			SkinnedMeshRenderer skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
			MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
			if ( skinnedMeshRenderer != null || meshRenderer != null )
			{
				IHEORendererComponent heoRenderer = new HELRenderer( gameObject , exportRoot );
	        	heoRenderer.InternalDataStorage.Add<HEODracoSettings>( "HEODracoSettings" , heoDracoSettings );
	        	heoGameObject.AddHEOComponent( heoRenderer );
			}
			

			ReflectionProbe reflectionProbe = gameObject.GetComponent<ReflectionProbe>();
			if ( reflectionProbe != null )
			{
	            IHEOReflectionProbeComponent heoReflectionProbe = new HELReflectionProbe( reflectionProbe );
	            heoGameObject.AddHEOComponent( heoReflectionProbe );
			}
			
			 

			
			// Adds every component on the node that implements IHEOComponent, after the components
			// created above.
			foreach ( Component component in gameObject.GetComponents(typeof( IHEOComponent )) ) 
			{
				heoGameObject.AddHEOComponent( (IHEOComponent)component );
			}
			


			for ( int i = 0; i < gameObject.transform.childCount; i++ )
            {
            	CHEOGameObject heoNode = await FindNode( gameObject.transform.GetChild( i ).gameObject , exportRoot , globalHEODracoSettings );
				heoGameObject.AddChildObject( heoNode );
            }
			
			
			return heoGameObject;
		}
		
		
		/// <summary>
		/// Returns true if any SkinnedMeshRenderer on this node or below has a bone whose local
		/// rotation or local scale differs from identity under Unity's approximate equality. Local
		/// position is not checked.
		/// </summary>
		private static bool IsNeedNormalizedBone( GameObject gameObject )
		{
			SkinnedMeshRenderer skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
			if ( skinnedMeshRenderer != null )
			{
		       foreach ( Transform trans in skinnedMeshRenderer.bones )
		       {
		       	if ( trans.transform.localRotation != Quaternion.identity )
		       	{
		       		return true;
		       	}

		       	if ( trans.transform.localScale != Vector3.one )
		       	{
		       		return true;
		       	}
		       }
			}

		    for ( int i = 0; i < gameObject.transform.childCount; i++ )
            {
                Transform child = gameObject.transform.GetChild( i );
                if ( child == null )
                {
                	continue;
                }
		    	
		    	if ( IsNeedNormalizedBone( child.gameObject ) )
		    	{
		    		return true;
		    	}
            }
            
            return false;
		}

	}

}
