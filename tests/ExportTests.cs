/*
 * These tests export GameObject trees with Export and inspect the resulting CHEOGameObjects:
 * names, positions, rotation, scale, instance IDs and active state. They check the fixed order of
 * each node's components and that a node's own HEODraco overrides the export-wide Draco settings
 * for its collider and renderer. They check that OnExported is raised once, and that each collider
 * kind is stored under its key with its fields.
 */
using System.Linq;
using System.Threading.Tasks;
using HEOExporter;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using UnityEngine;
using Xunit;
using N = System.Numerics;

namespace HELMediator.Tests
{
    public class ExportTests : SceneTest
    {
        [Fact]
        public async Task ExportsTheHierarchy()
        {
            var root = Node("Root");
            Node("First", root, 1, 2, 3);
            var box = Node("Second", root, -1, 0, 0).AddComponent<BoxCollider>();
            box.center = new Vector3(0, 0.5f, 0);
            box.size = new Vector3(2, 1, 3);

            var heoRoot = await Export(root);

            Assert.Equal("Root", heoRoot.GetName());
            // The root is expected to get a lightmap component although the scene has no lights.
            Assert.Contains(heoRoot.GetHEOComponentList(), component => component is IHEOLightmapComponent);
            var children = heoRoot.GetChildObjectList();
            Assert.Equal(new[] { "First", "Second" }, children.Select(child => child.GetName()));
            Assert.Equal(new N.Vector3(1, 2, 3), children[0].GetTransform().Position);
            Assert.Equal(new N.Vector3(-1, 0, 0), children[1].GetTransform().Position);
            var heoBox = Storage<IHEOColliderComponent>(children[1]).Get<CHEOBoxCollider>("HEOBoxCollider");
            Assert.Equal(new N.Vector3(0, 0.5f, 0), heoBox.Center);
            Assert.Equal(new N.Vector3(2, 1, 3), heoBox.Size);
        }

        [Fact]
        public async Task ExportsEveryNodeWithItsComponentsAndItsOwnDracoSettings()
        {
            var root = Node("Root");
            // An Animation component on the root gives the root a HELAnimator component after
            // HELLightmap.
            root.AddComponent<Animation>();
            var compressed = Node("Compressed", root, 0, 1, 0);
            compressed.transform.localRotation = Quaternion.Euler(0, 90, 0);
            compressed.transform.localScale = new Vector3(2, 2, 2);
            var draco = compressed.AddComponent<HEODraco>();
            draco.Enabled = true;
            // This node's own settings, with 11 bits, are expected to win over the (false,1,2,3,4)
            // settings passed to Export.
            draco.PositionQuantization = 11;
            compressed.AddComponent<SphereCollider>();
            compressed.AddComponent<MeshRenderer>();
            var hidden = Node("Hidden", root);
            // The inactive node is still exported with all its components, but with IsActive
            // false.
            hidden.SetActive(false);
            hidden.AddComponent<BoxCollider>();
            hidden.AddComponent<ReflectionProbe>().hdr = false;
            var material = new Material(new Shader("Custom"));
            var customShader = hidden.AddComponent<HEOCustomShader>();
            customShader.material = material;
            var info = hidden.AddComponent<HEOInfo>();
            var uvScroller = hidden.AddComponent<HEOUVScroller>();
            var exported = 0;
            // The second Export is expected not to raise the handler again, so exported stays at
            // 1.
            CHEOExporter.OnExported += () => exported++;

            var heoRoot = await Export(root, new HEODracoSettings(false, 1, 2, 3, 4));

            Assert.Equal(1, exported);
            await Export(root);
            Assert.Equal(1, exported);
            Assert.Equal(new[] { "HELLightmap", "HELAnimator" }, heoRoot.GetHEOComponentList().Select(component => component.GetType().Name));
            var (heoCompressed, heoHidden) = (heoRoot.GetChildObjectList()[0], heoRoot.GetChildObjectList()[1]);
            var transform = heoCompressed.GetTransform();
            Assert.Equal(compressed.GetInstanceID(), transform.InstanceID);
            // A dot product above 0.9999 accepts float error around a 90° turn about y instead of
            // requiring exact equality.
            Assert.True(N.Quaternion.Dot(N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitY, System.MathF.PI / 2), transform.Rotation) > 0.9999f);
            Assert.Equal(new N.Vector3(2, 2, 2), transform.Scale);
            Assert.True(heoCompressed.IsActive());
            Assert.False(heoHidden.IsActive());
            // HEODraco itself is listed after the collider and renderer components.
            Assert.Equal(new[] { "HELCollider", "HELRenderer", "HEODraco" }, heoCompressed.GetHEOComponentList().Select(component => component.GetType().Name));
            // Only the first two components, the collider and the renderer, carry the node's Draco
            // settings.
            foreach (var component in heoCompressed.GetHEOComponentList().Take(2))
            {
                var settings = component.InternalDataStorage.Get<HEODracoSettings>("HEODracoSettings");
                Assert.True(settings.Enabled);
                Assert.Equal(11, settings.PositionQuantization);
            }
            // Hidden has no HEODraco, so its collider keeps the disabled settings passed to
            // Export.
            Assert.False(Storage<IHEOColliderComponent>(heoHidden).Get<HEODracoSettings>("HEODracoSettings").Enabled);
            var heoComponents = heoHidden.GetHEOComponentList();
            // The custom shader, info and UV scroller components are exported as the very same
            // objects, after the collider and the reflection probe.
            Assert.Equal(new IHEOComponent[] { customShader, info, uvScroller }, heoComponents.Skip(2));
            Assert.IsAssignableFrom<IHEOReflectionProbeComponent>(heoComponents[1]);
            // The custom shader stores its material's instance ID.
            Assert.Equal(material.GetInstanceID(), customShader.InternalDataStorage.Get<int>("InstanceID"));
        }

        [Fact]
        public async Task ExportsEachKindOfCollider()
        {
            var root = Node("Root");
            var node = Node("Colliders", root);
            var box = node.AddComponent<BoxCollider>();
            // A disabled collider is still exported, with Enabled false.
            box.enabled = false;
            box.center = new Vector3(1, 0, 0);
            var sphere = node.AddComponent<SphereCollider>();
            sphere.center = new Vector3(0, 2, 0);
            sphere.radius = 3;
            var capsule = node.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0, 0, 4);
            capsule.radius = 0.25f;
            capsule.height = 5;
            capsule.direction = 2;
            node.AddComponent<MeshCollider>().sharedMesh = NewMesh(new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 0, 0) }, new[] { 0, 1, 2 });

            var storage = Storage<IHEOColliderComponent>((await Export(root)).GetChildObjectList()[0]);

            var heoBox = storage.Get<CHEOBoxCollider>("HEOBoxCollider");
            Assert.False(heoBox.Enabled);
            // The size was never set, so it is expected to be the BoxCollider default of one.
            Assert.Equal((new N.Vector3(1, 0, 0), N.Vector3.One), (heoBox.Center, heoBox.Size));
            var heoSphere = storage.Get<CHEOSphereCollider>("HEOSphereCollider");
            Assert.Equal((true, new N.Vector3(0, 2, 0), 3f), (heoSphere.Enabled, heoSphere.Center, heoSphere.Radius));
            var heoCapsule = storage.Get<CHEOCapsuleCollider>("HEOCapsuleCollider");
            // The capsule's direction is passed through as an int, 2 here.
            Assert.Equal((new N.Vector3(0, 0, 4), 0.25f, 5f, 2), (heoCapsule.Center, heoCapsule.Radius, heoCapsule.Height, heoCapsule.Direction));
            var heoMesh = storage.Get<CHEOMeshCollider>("HEOMeshCollider");
            Assert.True(heoMesh.Enabled);
            Assert.Equal(new[] { N.Vector3.Zero, N.Vector3.UnitY, N.Vector3.UnitX }, heoMesh.VertexBuffer.Vertices);
            // Without Draco, the mesh collider keeps its raw vertices and one index list for its
            // single submesh.
            Assert.Equal(new[] { 0, 1, 2 }, heoMesh.VertexBuffer.IndicesList.Single());
        }
    }
}
