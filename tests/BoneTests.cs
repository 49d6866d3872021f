/*
 * These tests cover bone handling on export. With RenameBonesWithSameName, duplicate bone names
 * are numbered in the scene and in the exported skin. With NormalizedBone, a copy named
 * "Avatar(Clone)" is exported whose skinned and static vertices keep the posed shape, while its
 * bones get identity rotation and unit scale. The scene's original stays untouched and no clone is
 * left behind. When normalization fails, an error is logged and the unnormalized original is
 * exported, again with no clone left.
 */
using System.Linq;
using System.Threading.Tasks;
using HEOExporter;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using UnityEngine;
using Xunit;
using N = System.Numerics;
using Object = UnityEngine.Object;

namespace HELMediator.Tests
{
    public class BoneTests : SceneTest
    {
        /// <summary>
        /// Shared by the two normalization tests.
        /// </summary>
        private static readonly HEOExportSettings s_Normalize = new HEOExportSettings { NormalizedBone = true };

        /// <summary>
        /// Binds a vertex wholly to one bone.
        /// </summary>
        private static BoneWeight To(int bone) => new BoneWeight { boneIndex0 = bone, weight0 = 1 };

        /// <summary>
        /// A transform whose name ends in "(Clone)" means the normalized copy was left in the
        /// scene; both normalization tests expect none after export.
        /// </summary>
        private static bool CopyLeft() => Object.FindObjectsOfType(typeof(Transform)).Any(transform => transform.name.EndsWith("(Clone)"));

        // Avatar: Body (skinned on Hips and Spine, which is turned and scaled), Hips > Spine > Tip, a turned static Hat, and a skin without mesh.
        private (GameObject avatar, SkinnedMeshRenderer skin, Transform spine) Rig()
        {
            var avatar = Node("Avatar");
            var body = Node("Body", avatar);
            var hips = Node("Hips", avatar);
            var spine = Node("Spine", hips, 0, 1, 0);
            Node("Tip", spine, 1, 0, 0);
            var mesh = NewMesh(new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0) }, new[] { 0, 1, 2 });
            mesh.boneWeights = new[] { To(0), To(1), To(1) };
            var skin = Skin(body, mesh, hips, spine);
            // The spine is turned and scaled after Skin, so the posed shape differs from the
            // mesh's raw vertices.
            spine.transform.localRotation = Quaternion.Euler(0, 0, 90);
            spine.transform.localScale = new Vector3(2, 2, 2);
            var hat = Node("Hat", avatar, 0, 3, 0);
            hat.transform.localRotation = Quaternion.Euler(0, 90, 0);
            // The hat's vertex (1,0,0), turned 90° about y, becomes (0,0,-1), which
            // NormalizesACopyThatKeepsTheSkinnedPose expects in the exported static mesh.
            hat.AddComponent<MeshFilter>().sharedMesh = NewMesh(new[] { new Vector3(1, 0, 0) });
            hat.AddComponent<MeshRenderer>();
            // A skin without a mesh; the OnExported handler skips it by requiring sharedMesh.
            Node("NoMesh", avatar).AddComponent<SkinnedMeshRenderer>();
            return (avatar, skin, spine.transform);
        }

        /// <summary>
        /// Bakes the skin's current pose into a fresh mesh and returns its vertices as
        /// System.Numerics vectors for Near.
        /// </summary>
        private static N.Vector3[] Baked(SkinnedMeshRenderer skin)
        {
            var mesh = new Mesh();
            skin.BakeMesh(mesh);
            return mesh.vertices.Select(v => new N.Vector3(v.x, v.y, v.z)).ToArray();
        }

        /// <summary>
        /// Reads the uncompressed vertices of the node's single renderer component; Draco is off
        /// and no bone table or node list is passed.
        /// </summary>
        private static async Task<N.Vector3[]> Vertices(CHEOGameObject node)
            => (await node.GetHEOComponentList().OfType<IHEORendererComponent>().Single().CreateVertexBuffer(new HEODracoSettings(false, 0, 0, 0, 0), null, false, null, 0, null)).Vertices.ToArray();

        [Fact]
        public async Task RenamesBonesWithTheSameName()
        {
            var root = Node("Root");
            var armature = Node("Armature", root);
            var other = Node("Other", armature);
            var bones = new[] { Node("Bone", armature), other, Node("Bone", other), Node("Bone", other) };
            // Body is created after Armature, so Body is child [1] of the exported root.
            Skin(Node("Body", root), NewMesh(new Vector3[0]), bones);

            // The first export renames with RenameBonesWithSameName; the second export, with
            // default settings, is expected to see the scene's already renamed bones.
            var log = await Log(() => Export(root, settings: new HEOExportSettings { RenameBonesWithSameName = true }));
            var heoSkin = Storage<IHEORendererComponent>((await Export(root)).GetChildObjectList()[1]).Get<CHEOSkinnedMeshRenderer>("HEOSkinnedMeshRenderer");

            Assert.Contains("[HEOExporter] Automatically renamed bones with the same name.", log);
            // The first "Bone" keeps its name and later duplicates are numbered in order, with
            // "Other" not counted.
            Assert.Equal(new[] { "Bone", "Other", "Bone_1", "Bone_2" }, bones.Select(bone => bone.name));
            Assert.Equal(new[] { "Bone", "Other", "Bone_1", "Bone_2" }, heoSkin.Bones.Select(bone => bone.Name));
        }

        [Fact]
        public async Task NormalizesACopyThatKeepsTheSkinnedPose()
        {
            var (avatar, skin, spine) = Rig();
            var posed = Baked(skin);
            N.Vector3[] bakedCopy = null;
            // Bakes the normalized copy inside OnExported, while it still exists; after the
            // export, CopyLeft is expected to be false.
            CHEOExporter.OnExported += () => bakedCopy = Baked(Object.FindObjectsOfType(typeof(SkinnedMeshRenderer)).Cast<SkinnedMeshRenderer>().Single(s => s != skin && s.sharedMesh));

            var heoAvatar = await Export(avatar, settings: s_Normalize);

            // (1,1,0) is (1,0,0) from Spine; turned 90° about z it becomes (0,1,0), scaled by 2 it
            // becomes (0,2,0), and adding Spine's (0,1,0) gives (0,3,0).
            Near(new[] { new N.Vector3(0, 0, 0), new N.Vector3(0, 1, 0), new N.Vector3(0, 3, 0) }, posed);
            Near(posed, bakedCopy);
            Near(posed, await Vertices(heoAvatar.GetChildObjectList()[0]));
            Assert.Equal("Avatar(Clone)", heoAvatar.GetName());
            // Child [1] is Hips and its child [0] is Spine.
            var heoSpine = heoAvatar.GetChildObjectList()[1].GetChildObjectList()[0];
            var heoTip = heoSpine.GetChildObjectList()[0];
            // Tip, at (1,0,0) under the turned and doubled Spine, is expected at (0,2,0) relative
            // to a Spine that now has identity rotation and unit scale.
            foreach (var (node, position) in new[] { (heoSpine, N.Vector3.UnitY), (heoTip, N.Vector3.UnitY * 2) })
            {
                Near(new[] { position, N.Vector3.One }, new[] { node.GetTransform().Position, node.GetTransform().Scale });
                Assert.Equal(N.Quaternion.Identity, node.GetTransform().Rotation);
            }
            Near(new[] { new N.Vector3(0, 0, -1) }, await Vertices(heoAvatar.GetChildObjectList()[2]));
            // The scene's original spine and pose are expected to be unchanged by normalization.
            Assert.True(spine.localRotation == Quaternion.Euler(0, 0, 90) && spine.localScale == new Vector3(2, 2, 2));
            Near(posed, Baked(skin));
            Assert.False(CopyLeft());
        }

        [Fact]
        public async Task ExportsTheOriginalWhenNormalizationFails()
        {
            var (avatar, skin, _) = Rig();
            // A skin without a root bone is expected to make normalization fail.
            skin.rootBone = null;

            CHEOGameObject heoAvatar = null;
            var log = await Log(async () => heoAvatar = await Export(avatar, settings: s_Normalize));

            Assert.Contains("[Error] Failed to Bone Normalization.", log);
            Assert.Equal("Avatar", heoAvatar.GetName());
            // A Spine scale of 2 shows that the unnormalized original was exported.
            Assert.Equal(N.Vector3.One * 2, heoAvatar.GetChildObjectList()[1].GetChildObjectList()[0].GetTransform().Scale);
            Assert.False(CopyLeft());
        }
    }
}
