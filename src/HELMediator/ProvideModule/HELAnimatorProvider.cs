/*
 * Gathers the animation data of a Unity object hierarchy into an animator component's
 * InternalDataStorage for export. Provide first stores empty containers and a humanoid flag, then
 * walks the CHEOGameObject tree and the GameObject tree in the same depth-first pre-order.
 * Position j in one list is used to pick the node in the other, so both trees must have the same
 * shape and child order. It then reads VRM spring bone settings by reflection, maps humanoid bones
 * and the nodes under skinned mesh root bones to those pre-order indices, and converts each
 * animation clip's curves into HEM clips. The helpers share state through the storage keys and the
 * gameObjectIndexDict that FindGameObject fills.
 */
using HEMExporter.HEM;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace HELMediator.ProvideModule
{
    public class HELAnimatorProvider
    {
        /// <summary>
        /// Fills the storage in a fixed order: containers and flag, both node lists, spring bones,
        /// humanoid bone map, per-node bone entries, then clips. The order matters because later
        /// steps read what earlier ones stored. The method returns true on every path that ends
        /// normally.
        /// </summary>
        public static bool Provide(IHEOAnimatorComponent heoAnimator, GameObject gameObject, CHEOGameObject heoGameObject)
        {
            Animator animator = gameObject.GetComponent<Animator>();
            heoAnimator.InternalDataStorage.Add("heoGameObject", heoGameObject);
            heoAnimator.InternalDataStorage.Add("hemClipList", new List<IHEMClip>());
            // Maps each humanoid bone the avatar defines to the HEO node found at the same
            // pre-order position as its Transform's GameObject.
            heoAnimator.InternalDataStorage.Add("heoBoneList", new Dictionary<HEOHumanBodyBones, CHEOGameObject>());
            // Keyed by GameObject name. Each value holds the node's pre-order index, whether any
            // spring bone lists it as a root, and the positions of those spring bones in
            // SpringBoneList.
            heoAnimator.InternalDataStorage.Add("heoNonHumanBoneList", new Dictionary<string, (int, bool, List<int>)>());
            // The checks short-circuit, so the avatar is read only when an Animator exists. Only a
            // humanoid avatar turns on the bone mapping below.
            bool isHuman = (animator != null) && (animator.avatar != null) && animator.avatar.isHuman;
            heoAnimator.InternalDataStorage.Add("isHuman", isHuman);
            var heoGameObjectList = new List<CHEOGameObject>();
            var gameObjectList = new List<GameObject>();
            var gameObjectIndexDict = new Dictionary<GameObject, int>();
            
            if (heoGameObject != null)
                FindHEOGameObject(heoGameObject, ref heoGameObjectList);
            if (gameObject != null)
                FindGameObject(gameObject, ref gameObjectList, ref gameObjectIndexDict);

            // This must run after FindGameObject, because collider groups are keyed by the
            // pre-order index that gameObjectIndexDict holds.
            List<CHEOSpringBone> heoSpringBoneList = GetHEOSpringBoneList(gameObject, ref gameObjectIndexDict);
            heoAnimator.InternalDataStorage.Add("SpringBoneList", heoSpringBoneList);

            if (isHuman)
            {
                // Tries every HumanBodyBones value below LastBone. Bones the avatar does not map
                // return null and are skipped.
                for (int i = 0; (int)HumanBodyBones.LastBone > i; ++i)
                {
                    Transform boneTransform = animator.GetBoneTransform((HumanBodyBones)i);
                    if (boneTransform == null)
                        continue;

                    // Linear search of the pre-order list. Each GameObject appears once, so at
                    // most one match is added per bone and the dictionary Add sees each bone key
                    // once.
                    for (int j = 0; gameObjectList.Count() > j; ++j)
                        if (gameObjectList[j] == boneTransform.gameObject)
                        {
                            // Records the shared pre-order position on the HEO node so the
                            // exported bone can be tied back to its place in the hierarchy.
                            heoGameObjectList[j].m_Index = j;
                            heoAnimator.InternalDataStorage.Get<Dictionary<HEOHumanBodyBones, CHEOGameObject>>("heoBoneList").Add((HEOHumanBodyBones)i, heoGameObjectList[j]);
                        }
                }
            }

            // One root per SkinnedMeshRenderer. Each subtree is walked, and because entries are
            // keyed by name, the first node seen with a given name keeps its entry.
            var boneList = FindAllRootBonesInChildren(gameObject);
            foreach (var bone in boneList)
            {
                FindGameObjectIndex(bone.gameObject, heoSpringBoneList, ref gameObjectIndexDict, heoAnimator);
            }

            var animationClipList = new List<AnimationClip>();
            var animationComponent = gameObject.GetComponent<Animation>();
            // An Animation component takes precedence: only its default clip is used. The
            // Animator's controller is not consulted, even when that clip is null.
            if (animationComponent != null)
            {
                var animationClip = animationComponent.clip;
                if (animationClip != null)
                    animationClipList.Add(animationClip);
            }
            else
            {
                if(animator != null)
                {
                    var animatorController = animator.runtimeAnimatorController;
                    if( animatorController != null )
                    {
                        foreach (var animationClip in animatorController.animationClips)
                            animationClipList.Add(animationClip);
                    }
                    else
                    {
                        // The Animator is present but has no controller, so no clips are exported
                        // from it.
                        Debug.LogWarning("[Warning] animator.runtimeAnimatorController is null");
                    }
                }
            }

            // Clips are appended to hemClipList in the order they were gathered.
            foreach (var animationClip in animationClipList)
            {
                ConvertToHEMClip(animationClip, heoAnimator);
            }

            return true;
        }

        /// <summary>
        /// Copies each float curve of the clip into HEM form, keeping binding order in the list and
        /// looking up each curve by its binding object. Object reference curves are not read,
        /// because GetCurveBindings returns only float curve bindings.
        /// </summary>
        private static void ConvertToHEMClip(AnimationClip clip, IHEOAnimatorComponent heoAnimator)
        {
            List<CHEMCurveBinding> hemCurveBindingList = new List<CHEMCurveBinding>();
            Dictionary<CHEMCurveBinding, CHEMCurve> hemCurveDict = new Dictionary<CHEMCurveBinding, CHEMCurve>();

            foreach (var binding in AnimationUtility.GetCurveBindings(clip))
            {
                var hemCurveBinding = new CHEMCurveBinding(binding.propertyName, binding.path);
                hemCurveBindingList.Add(hemCurveBinding);

                var curve = AnimationUtility.GetEditorCurve(clip, binding);
                var hemKeyframeList = new List<CHEMKeyframe>();
                // Every key keeps its tangents, weights, time, value and weighted mode, so the
                // curve shape can be rebuilt as Unity evaluates it.
                foreach (var key in curve.keys)
                {
                    var hemKeyframe
                        = new CHEMKeyframe
                        (
                            key.inTangent,
                            key.inWeight,
                            key.outTangent,
                            key.outWeight,
                            key.time,
                            key.value,
                            key.weightedMode
                        );

                    hemKeyframeList.Add(hemKeyframe);
                }
                hemCurveDict.Add(hemCurveBinding, new CHEMCurve(hemKeyframeList));
            }
            var hemClip = new CHEMClip(clip.name, hemCurveBindingList, hemCurveDict);
            heoAnimator.InternalDataStorage.Get<List<IHEMClip>>("hemClipList").Add(hemClip);
        }

        /// <summary>
        /// The VRM spring bone type is resolved by its assembly-qualified name. When that assembly
        /// is not loaded, the result is an empty list and no spring bone data is exported.
        /// </summary>
        private static List<CHEOSpringBone> GetHEOSpringBoneList(GameObject gameObject, ref Dictionary<GameObject, int> gameObjectIndexDict)
        {
            List<CHEOSpringBone> heoSpringBoneList = new List<CHEOSpringBone>();

            Type type = Type.GetType("VRM.VRMSpringBone, VRM");
            if (type == null)
                return heoSpringBoneList;
            Component[] components = gameObject.GetComponentsInChildren(type);
            if (components == null)
                return heoSpringBoneList;


            foreach (Component component in components)
            {
                // One entry per component in GetComponentsInChildren order. FindGameObjectIndex
                // stores positions in this list.
                heoSpringBoneList.Add(CreateHEOSpringBone(component, ref gameObjectIndexDict));
            }

            return heoSpringBoneList;
        }
        /// <summary>
        /// Reads public instance fields of a VRM spring bone by reflection. If the component, its
        /// collider groups or any of the root bones, stiffness, gravity, drag or hit radius fields
        /// are missing, a default CHEOSpringBone is returned. A default is still added, so list
        /// positions stay matched to the components.
        /// </summary>
        private static CHEOSpringBone CreateHEOSpringBone(Component springBone, ref Dictionary<GameObject, int> gameObjectIndexDict)
        {
            CHEOSpringBone heoSpringBone = new CHEOSpringBone();

            String springBoneName = "VRM.VRMSpringBone, VRM";
            String springBoneColliderGroupName = "VRM.VRMSpringBoneColliderGroup, VRM";
            String springBoneSphereColliderName = "VRM.VRMSpringBoneColliderGroup+SphereCollider, VRM";
            String vector3Name = "UnityEngine.Vector3, UnityEngine";

            if (springBone == null)
            {
                return heoSpringBone;
            }

            var colliderGroups = GetFieldIfExist(springBoneName, springBone, "ColliderGroups") as IEnumerable;
            if (colliderGroups == null)
            {
                return heoSpringBone;
            }
            var colliderGroupDict = new Dictionary<int, List<(System.Numerics.Vector3 offset, float radius)>>();
            foreach (object colliderGroup in colliderGroups)
            {
                // The Component cast uses Unity's overloaded bool, so a destroyed or non-component
                // group gives null and is skipped.
                GameObject colliderObj = (colliderGroup as Component) ? ((Component)colliderGroup).gameObject : null;
                if (colliderObj == null)
                    continue;

                var colliderGroupList = new List<(System.Numerics.Vector3, float)>();
                var colliders = GetFieldIfExist(springBoneColliderGroupName, colliderGroup, "Colliders") as IEnumerable;
                if (colliders != null)
                {
                    foreach( object collider in colliders )
                    {
                        // Offset holds a boxed Vector3. Its x, y and z fields are read by
                        // reflection, and the (float) casts unbox them. A collider missing any
                        // part, or its radius, is left out of the group.
                        var offset = GetFieldIfExist(springBoneSphereColliderName, collider, "Offset");
                        if ( offset != null )
                        {
                            var offsetX = GetFieldIfExist(vector3Name, offset, "x");
                            var offsetY = GetFieldIfExist(vector3Name, offset, "y");
                            var offsetZ = GetFieldIfExist(vector3Name, offset, "z");
                            if ( offsetX != null && offsetY != null && offsetZ != null)
                            {
                                var radius = GetFieldIfExist(springBoneSphereColliderName, collider, "Radius");
                                if ( radius != null )
                                {
                                    var localOffset = new System.Numerics.Vector3((float)offsetX, (float)offsetY, (float)offsetZ);
                                    colliderGroupList.Add((localOffset, (float)radius));
                                }
                            }
                        }
                    }
                    // Keyed by the collider group object's pre-order index, so the group object
                    // must be inside the exported hierarchy for the lookup to succeed. Two groups
                    // on the same object leave only the later list.
                    colliderGroupDict[gameObjectIndexDict[colliderObj]] = colliderGroupList;
                }

            }

            var rootBones = GetFieldIfExist(springBoneName, springBone, "RootBones");
            if (rootBones == null)
            {
                return heoSpringBone;
            }
            var stiffnessForce = GetFieldIfExist(springBoneName, springBone, "m_stiffnessForce");
            if (stiffnessForce == null)
            {
                return heoSpringBone;
            }
            var gravityPower = GetFieldIfExist(springBoneName, springBone, "m_gravityPower");
            if (gravityPower == null)
            {
                return heoSpringBone;
            }
            var dragForce = GetFieldIfExist(springBoneName, springBone, "m_dragForce");
            if (dragForce == null)
            {
                return heoSpringBone;
            }

            var hitRadius = GetFieldIfExist(springBoneName, springBone, "m_hitRadius");
            if (hitRadius == null)
            {
                return heoSpringBone;
            }



            heoSpringBone = new CHEOSpringBone();

            // Root bones are stored as GameObject instance IDs. FindGameObjectIndex later compares
            // these with each node's GetInstanceID.
            foreach (Transform rootBone in ((List<Transform>)rootBones))
            {
                if (rootBone != null)
                    heoSpringBone.RootBoneIDList.Add(rootBone.gameObject.GetInstanceID());
            }

            heoSpringBone.ColliderGroups = colliderGroupDict;
            heoSpringBone.StiffnessForce = (float)stiffnessForce;
            heoSpringBone.GravityPower = (float)gravityPower;
            heoSpringBone.DragForce = (float)dragForce;
            heoSpringBone.HitRadius = (float)hitRadius;

    
            return heoSpringBone;
        }
        /// <summary>
        /// Returns null when the type name does not resolve or has no public instance field of that
        /// name. classObj must be an instance of that type for GetValue to succeed.
        /// </summary>
        private static object GetFieldIfExist(string className, object classObj, string fieldName)
        {
            Type classType = Type.GetType(className);
            if (classType == null)
                return null;
            System.Reflection.FieldInfo field = classType.GetField(fieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (field == null)
                return null;
            return field.GetValue(classObj);
        }

        /// <summary>
        /// Pre-order walk: a node is added, then each child subtree in child order. This matches
        /// FindGameObject, so positions line up.
        /// </summary>
        private static void FindHEOGameObject(CHEOGameObject heoGameObject, ref List<CHEOGameObject> heoGameObjectList)
        {
            heoGameObjectList.Add(heoGameObject);
            for (int i = 0; heoGameObject.GetChildObjectList().Count > i; ++i)
            {
                FindHEOGameObject(heoGameObject.GetChildObjectList()[i], ref heoGameObjectList);
            }
        }
        private static void FindGameObject(GameObject gameObject, ref List<GameObject> gameObjectList, ref Dictionary<GameObject, int> gameObjectIndexDict)
        {
            gameObjectList.Add(gameObject);
            // The index is the dictionary count before insertion, which equals the position in
            // gameObjectList. Example: root 0, its first child 1, that child's child 2, the root's
            // second child 3.
            gameObjectIndexDict.Add(gameObject, gameObjectIndexDict.Count);
            for (int i = 0; gameObject.transform.childCount > i; ++i)
            {
                FindGameObject(gameObject.transform.GetChild(i).gameObject, ref gameObjectList, ref gameObjectIndexDict);
            }
        }

        /// <summary>
        /// Walks a subtree in pre-order and records, for each node, which spring bones list it as a
        /// root. Example: if spring bones 0 and 2 list a node, its entry is (index, true, [0, 2]).
        /// </summary>
        private static void FindGameObjectIndex(GameObject gameObject, List<CHEOSpringBone> HEOSpringBoneList, ref Dictionary<GameObject, int> gameObjectIndexDict,
            IHEOAnimatorComponent heoAnimator)
        {
            bool hasSpringBone = false;
            var rootSpringBoneList = new List<int>();
            for (int i = 0; HEOSpringBoneList.Count > i; ++i)
            {
                if (HEOSpringBoneList[i].RootBoneIDList.Contains(gameObject.GetInstanceID()))
                {
                    hasSpringBone = true;
                    rootSpringBoneList.Add(i);
                }
            }
            var heoNonHumanBoneList = heoAnimator.InternalDataStorage.Get<Dictionary<string, (int, bool, List<int>)>>("heoNonHumanBoneList");
            // A node whose name is already present is not added again, but its children are still
            // visited.
            if( !heoNonHumanBoneList.ContainsKey(gameObject.name) )
                heoNonHumanBoneList.Add(gameObject.name, (gameObjectIndexDict[gameObject], hasSpringBone, rootSpringBoneList));

            for (int i = 0; gameObject.transform.childCount > i; ++i)
            {
                FindGameObjectIndex(gameObject.transform.GetChild(i).gameObject, HEOSpringBoneList, ref gameObjectIndexDict, heoAnimator);
            }
        }

        /// <summary>
        /// A renderer whose rootBone is null adds nothing. Renderers sharing a root add it more
        /// than once, and the later walks then find every name already present.
        /// </summary>
        private static List<Transform> FindAllRootBonesInChildren(GameObject gameObject)
        {
            List<Transform> rootBonesList = new List<Transform>();

            var renderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

            foreach (var renderer in renderers)
                if (renderer.rootBone != null)
                    rootBonesList.Add(renderer.rootBone);

            return rootBonesList;
        }
    }
}
