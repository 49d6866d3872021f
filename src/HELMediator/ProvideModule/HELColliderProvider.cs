/*
 * Converts the Unity colliders on a GameObject into HEO collider records stored in the component's
 * InternalDataStorage. Provide handles box, sphere and capsule colliders, storing each kind found
 * under its own key, so an object can get several records. GetComponent takes only the first
 * collider of each kind. ProvideAsync handles a MeshCollider separately. It reads the Draco
 * settings that must already be in the same storage, and builds the mesh vertex buffer either
 * compressed or plain through HELRendererProvider.
 */
using System.Threading.Tasks;
using System.Numerics;
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    public class HELColliderProvider
    {
        public static bool Provide(IHEOColliderComponent heoCollider, GameObject gameObject)
        {
            var boxCollider = gameObject.GetComponent<BoxCollider>();
            var sphereCollider = gameObject.GetComponent<SphereCollider>();
            var capsuleCollider = gameObject.GetComponent<CapsuleCollider>();

            // Unity's bool conversion is false when no such component exists, so that collider
            // kind is simply not recorded.
            if (boxCollider)
            {
                var center = boxCollider.center;
                var size = boxCollider.size;
                // Enabled state, center and size are copied, with each UnityEngine vector rebuilt
                // as a System.Numerics vector one component at a time.
                heoCollider.InternalDataStorage.Add<CHEOBoxCollider>
                (
                    "HEOBoxCollider",
                    new CHEOBoxCollider
                    (
                        boxCollider.enabled,
                        new System.Numerics.Vector3(center.x, center.y, center.z),
                        new System.Numerics.Vector3(size.x, size.y, size.z)
                    )
                );
            }
            if (sphereCollider)
            {
                var center = sphereCollider.center;
                var radius = sphereCollider.radius;
                heoCollider.InternalDataStorage.Add<CHEOSphereCollider>
                (
                    "HEOSphereCollider",
                    new CHEOSphereCollider
                    (
                        sphereCollider.enabled,
                        new System.Numerics.Vector3(center.x, center.y, center.z),
                        radius
                    )
                );
            }
            if (capsuleCollider)
            {
                var center = capsuleCollider.center;
                var radius = capsuleCollider.radius;
                var height = capsuleCollider.height;
                // Unity's capsule axis index, 0 for X, 1 for Y and 2 for Z, is passed through
                // unchanged.
                var direction = capsuleCollider.direction;
                heoCollider.InternalDataStorage.Add<CHEOCapsuleCollider>
                (
                    "HEOCapsuleCollider",
                    new CHEOCapsuleCollider
                    (
                        capsuleCollider.enabled,
                        new System.Numerics.Vector3(center.x, center.y, center.z),
                        radius, height, direction
                    )
                );
            }
            return true;
        }

        public static async Task<bool> ProvideAsync(IHEOColliderComponent heoCollider, GameObject gameObject)
        {
            // The settings must already be stored under this key, because Enabled is read from
            // them before any mesh work starts.
            var dracoSettings = heoCollider.InternalDataStorage.Get<HEODracoSettings>("HEODracoSettings");

            var meshCollider = gameObject.GetComponent<MeshCollider>();
            if (meshCollider)
            {
                HEOExporter.Common.HELVertexBuffer vb = null;
                // When enabled, the collider's shared mesh goes through the Draco path with these
                // settings. Otherwise the uncompressed vertex buffer is built synchronously.
                if (dracoSettings.Enabled)
                {
                    vb = await HELRendererProvider.CreateDracoVertexBuffer(meshCollider.sharedMesh, null, false,
                        null, -1, dracoSettings);

                }
                else
                {
                    vb = HELRendererProvider.CreateVertexBuffer(meshCollider.sharedMesh);
                }

                heoCollider.InternalDataStorage.Add<CHEOMeshCollider>
                (
                    "HEOMeshCollider",
                    new CHEOMeshCollider
                    (
                        meshCollider.enabled,
                        vb
                    )
                );
            }

            return true;
        }
    }
}
