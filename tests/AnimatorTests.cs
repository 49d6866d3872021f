/*
 * These tests export the avatar that Rig builds and read the animator component's internal storage
 * through Storage<IHEOAnimatorComponent>. They check the humanoid bone map, the clips down to
 * single keyframe fields, and the non-human bone list with its spring roots. They also check the
 * spring bones and their collider spheres. The last test covers an Animator with no controller: a
 * warning is logged and the clip list is empty, and once an Animation component is added, its clip
 * is exported instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HEMExporter.HEM;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using UnityEngine;
using VRM;
using Xunit;
using N = System.Numerics;

namespace HELMediator.Tests
{
    public class AnimatorTests : SceneTest
    {
        // Avatar (humanoid Animator): Body (skinned, root bone Hips), Hips > Spine, Secondary (a spring bone on Spine, colliders on Hips,
        // each list with an empty slot first), NoRootBone (skinned, no root bone).
        private (GameObject avatar, Animator animator, GameObject spine) Rig()
        {
            var avatar = Node("Avatar");
            var animator = avatar.AddComponent<Animator>();
            // Head maps to "Missing", a name that no node in the rig has;
            // ExportsHumanoidBonesAndClips expects only Hips and Spine in heoBoneList, so an
            // unresolved human bone is expected to be left out.
            animator.avatar = new Avatar { humanBones = { [HumanBodyBones.Hips] = "Hips", [HumanBodyBones.Spine] = "Spine", [HumanBodyBones.Head] = "Missing" } };
            var body = Node("Body", avatar);
            var hips = Node("Hips", avatar);
            var spine = Node("Spine", hips);
            Skin(body, NewMesh(new Vector3[0]), hips, spine);
            var colliders = hips.AddComponent<VRMSpringBoneColliderGroup>();
            colliders.Colliders = new[] { new VRMSpringBoneColliderGroup.SphereCollider { Offset = new Vector3(0, 0.1f, 0), Radius = 0.2f } };
            var springBone = Node("Secondary", avatar).AddComponent<VRMSpringBone>();
            // The null slots in both lists are expected to be skipped:
            // ExportsSpringBonesWithTheirColliderGroups finds exactly one root bone ID and one
            // collider group.
            springBone.RootBones.AddRange(new[] { null, spine.transform });
            springBone.ColliderGroups = new[] { null, colliders };
            (springBone.m_stiffnessForce, springBone.m_gravityPower, springBone.m_dragForce, springBone.m_hitRadius) = (1, 2, 0.5f, 0.05f);
            // A skin with no root bone; the non-human bone list is still expected to hold only
            // Hips and Spine.
            Node("NoRootBone", avatar).AddComponent<SkinnedMeshRenderer>();
            return (avatar, animator, spine);
        }

        private static AnimationClip Clip(string name)
        {
            var clip = new AnimationClip { name = name };
            // The second key sets inTangent, outWeight and weightedMode so that
            // ExportsHumanoidBonesAndClips can check that these fields reach KeyframeList[1]
            // unchanged.
            clip.SetCurve("Hips/Spine", typeof(Transform), "localEulerAnglesRaw.z", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 45) { inTangent = 2, outWeight = 0.5f, weightedMode = WeightedMode.Both }));
            return clip;
        }

        [Fact]
        public async Task ExportsHumanoidBonesAndClips()
        {
            var (avatar, animator, _) = Rig();
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { Clip("Wave") } };

            var storage = Storage<IHEOAnimatorComponent>(await Export(avatar));

            Assert.True(storage.Get<bool>("isHuman"));
            var bones = storage.Get<Dictionary<HEOHumanBodyBones, CHEOGameObject>>("heoBoneList");
            Assert.Equal(new[] { HEOHumanBodyBones.Hips, HEOHumanBodyBones.Spine }, bones.Keys);
            // Index 3 (and 2 for Hips below) matches counting Avatar, Body, Hips, Spine from 0 in
            // the order Rig creates them.
            Assert.Equal(("Spine", 3), (bones[HEOHumanBodyBones.Spine].GetName(), bones[HEOHumanBodyBones.Spine].m_Index));
            // The cast to CHEMClip is needed because hemClipList holds the interface type.
            var clip = (CHEMClip)storage.Get<List<IHEMClip>>("hemClipList").Single();
            var binding = clip.CurveBindingList.Single();
            Assert.Equal(("Wave", "localEulerAnglesRaw.z", "Hips/Spine"), (clip.Name, binding.PropertyName, binding.Path));
            var key = clip.CurveDict[binding].KeyframeList[1];
            Assert.Equal((1f, 45f, 2f, 0.5f, WeightedMode.Both), (key.Time, key.Value, key.InTangent, key.OutWeight, key.WeightedMode));
        }

        [Fact]
        public async Task ExportsSpringBonesWithTheirColliderGroups()
        {
            var (avatar, _, spine) = Rig();

            var storage = Storage<IHEOAnimatorComponent>(await Export(avatar));

            var nonHumanBones = storage.Get<Dictionary<string, (int index, bool isSpringRoot, List<int> springBones)>>("heoNonHumanBoneList");
            Assert.Equal(new[] { "Hips", "Spine" }, nonHumanBones.Keys);
            Assert.Equal((2, false), (nonHumanBones["Hips"].index, nonHumanBones["Hips"].isSpringRoot));
            // springBones holds 0, the position of the only entry in SpringBoneList, so a bone
            // refers to its spring bones by index.
            Assert.Equal((3, true, 0), (nonHumanBones["Spine"].index, nonHumanBones["Spine"].isSpringRoot, nonHumanBones["Spine"].springBones.Single()));
            var springBone = storage.Get<List<CHEOSpringBone>>("SpringBoneList").Single();
            Assert.Equal(spine.GetInstanceID(), springBone.RootBoneIDList.Single());
            // The group is keyed by 2, the index of Hips, which carries the collider group; the
            // offset comes back as a System.Numerics vector.
            Assert.Equal((new N.Vector3(0, 0.1f, 0), 0.2f), springBone.ColliderGroups[2].Single());
            Assert.Equal((1f, 2f, 0.5f, 0.05f), (springBone.StiffnessForce, springBone.GravityPower, springBone.DragForce, springBone.HitRadius));
        }

        [Fact]
        public async Task WarnsOfAnAnimatorWithoutControllerAndTakesTheAnimationsClip()
        {
            var (avatar, _, _) = Rig();

            // The first export runs before any Animation component exists, so the empty clip list
            // and the warning both come from the Animator alone.
            var log = await Log(async () => Assert.Empty(Storage<IHEOAnimatorComponent>(await Export(avatar)).Get<List<IHEMClip>>("hemClipList")));
            avatar.AddComponent<Animation>().clip = Clip("Idle");
            var clips = Storage<IHEOAnimatorComponent>(await Export(avatar)).Get<List<IHEMClip>>("hemClipList");

            Assert.Contains("[Warning] animator.runtimeAnimatorController is null", log);
            // After the Animation component is added, its single clip is exported even though the
            // Animator still has no controller.
            Assert.Equal("Idle", ((CHEMClip)clips.Single()).Name);
        }
    }
}
