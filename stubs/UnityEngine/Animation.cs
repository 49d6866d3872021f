// Stand-in for the Unity engine (UnityEngine.dll): animators, avatars and animation clips, in plain form. It is not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone,
    }

    // A humanoid avatar names the transform of each human bone it maps.
    public class Avatar : Object
    {
        public Dictionary<HumanBodyBones, string> humanBones = new Dictionary<HumanBodyBones, string>();

        public bool isHuman => humanBones.Count > 0;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        public Avatar avatar;
        public RuntimeAnimatorController runtimeAnimatorController;

        // The transform under the animator that the avatar names for that bone, null when none.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (avatar == null || !avatar.humanBones.TryGetValue(humanBoneId, out var boneName))
                return null;
            return gameObject.GetComponentsInChildren<Transform>().FirstOrDefault(bone => bone.name == boneName);
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
    }

    public enum WeightedMode { None, In, Out, Both }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent, inWeight, outWeight;
        public WeightedMode weightedMode;

        public Keyframe(float time, float value)
        {
            this = default;
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }
    }

    public class AnimationClip : Object
    {
        internal readonly List<(EditorCurveBinding binding, AnimationCurve curve)> m_Curves = new List<(EditorCurveBinding, AnimationCurve)>();

        /// <summary>
        /// Each call appends, so a second curve for the same path, type and property sits beside
        /// the first, and GetEditorCurve returns only the first; Unity replaces the existing curve.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
            => m_Curves.Add((new EditorCurveBinding { path = relativePath, type = type, propertyName = propertyName }, curve));
    }
}
