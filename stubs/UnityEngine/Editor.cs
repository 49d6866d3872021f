// Stand-in for the Unity editor (UnityEditor): curves, asset paths and the build target, in plain form. It is not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public struct EditorCurveBinding
    {
        public string path;
        public Type type;
        public string propertyName;
    }

    public static class AnimationUtility
    {
        public static EditorCurveBinding[] GetCurveBindings(AnimationClip clip) => clip.m_Curves.Select(curve => curve.binding).ToArray();

        public static AnimationCurve GetEditorCurve(AnimationClip clip, EditorCurveBinding binding)
            => clip.m_Curves.FirstOrDefault(curve => curve.binding.Equals(binding)).curve;
    }

    public static class AssetDatabase
    {
        private static readonly Dictionary<Object, string> s_Paths = new Dictionary<Object, string>();

        public static void CreateAsset(Object asset, string path) => s_Paths[asset] = path;

        // "" for an object that is no asset.
        public static string GetAssetPath(Object assetObject) => s_Paths.TryGetValue(assetObject, out var path) ? path : "";

        public static void Refresh()
        {
        }
    }

    public enum BuildTarget { Android = 13, StandaloneWindows64 = 19 }

    public static class EditorUserBuildSettings
    {
        public static BuildTarget activeBuildTarget = BuildTarget.StandaloneWindows64;
    }
}
