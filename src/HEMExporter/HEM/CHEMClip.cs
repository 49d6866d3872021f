/*
 * Immutable data types for an animation clip. A CHEMClip carries a name, its bindings and a
 * dictionary from each binding to a curve, and each CHEMCurve is a list of CHEMKeyframe values
 * with tangents, weights, time, value and weighted mode. Constructors keep the passed lists and
 * dictionary themselves rather than copies, so later changes by the caller show through.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HEMExporter.HEM
{
    public interface IHEMClip
    {
    }

    /// <summary>
    /// An animation clip: its curves by binding.
    /// </summary>
    public class CHEMClip : IHEMClip
    {
        public string Name { get; }
        public List<CHEMCurveBinding> CurveBindingList { get; }
        /// <summary>
        /// CHEMCurveBinding does not override Equals or GetHashCode, so keys match by reference. A
        /// lookup needs the same binding instance that was added, and two bindings with equal
        /// PropertyName and Path are distinct keys.
        /// </summary>
        public Dictionary<CHEMCurveBinding, CHEMCurve> CurveDict { get; }

        public CHEMClip(string name, List<CHEMCurveBinding> curveBindingList, Dictionary<CHEMCurveBinding, CHEMCurve> curveDict)
        {
            Name = name;
            CurveBindingList = curveBindingList;
            CurveDict = curveDict;
        }
    }

    public class CHEMCurveBinding
    {
        public string PropertyName { get; }
        public string Path { get; }

        public CHEMCurveBinding(string propertyName, string path)
        {
            PropertyName = propertyName;
            Path = path;
        }
    }

    public class CHEMCurve
    {
        public List<CHEMKeyframe> KeyframeList { get; }

        public CHEMCurve(List<CHEMKeyframe> keyframeList)
        {
            KeyframeList = keyframeList;
        }
    }

    public class CHEMKeyframe
    {
        public float InTangent { get; }
        public float InWeight { get; }
        public float OutTangent { get; }
        public float OutWeight { get; }
        public float Time { get; }
        public float Value { get; }
        public WeightedMode WeightedMode { get; }

        public CHEMKeyframe(float inTangent, float inWeight, float outTangent, float outWeight, float time, float value, WeightedMode weightedMode)
        {
            InTangent = inTangent;
            InWeight = inWeight;
            OutTangent = outTangent;
            OutWeight = outWeight;
            Time = time;
            Value = value;
            WeightedMode = weightedMode;
        }
    }
}
