/*
 * Settings and enums shared by the export. HEODracoSettings is the global compression setting
 * passed to CHEOExporter.Export. HEOExportSettings holds two flags and may be omitted, in which
 * case Export receives null. The enums name reflection-probe handling, lightmap encoding and
 * humanoid bones.
 */
namespace HEOExporter.HEO
{
    public class HEODracoSettings
    {
        public bool Enabled { get; }
        public int PositionQuantization { get; }
        public int NormalQuantization { get; }
        public int TexCoordQuantization { get; }
        public int ColorQuantization { get; }

        /// <summary>
        /// Values are stored without range checks; the sample passes false, 14, 10, 12 and 8.
        /// </summary>
        public HEODracoSettings(bool enabled, int position, int normal, int texCoord, int color)
        {
            Enabled = enabled;
            PositionQuantization = position;
            NormalQuantization = normal;
            TexCoordQuantization = texCoord;
            ColorQuantization = color;
        }
    }

    public class HEOExportSettings
    {
        public bool RenameBonesWithSameName;
        public bool NormalizedBone;
    }

    public enum EHEOReflectionProbeDetectType
    {
        HEO_REFLECTION_PROBE_DETECT_TYPE_DEFAULT,
        HEO_REFLECTION_PROBE_DETECT_TYPE_NO_REFLECTION,
    }

    public enum LightMapEncodeType
    {
        /// <summary>
        /// RGBM is 0 and Exponential 1; the sample reads this type from the LightMapEncoding
        /// storage key.
        /// </summary>
        RGBM,
        Exponential,
    }

    // Unity's HumanBodyBones in the same order, LastBone left out.
    public enum HEOHumanBodyBones
    {
        /// <summary>
        /// Casting by number keeps the bone: Hips is 0, Jaw 23 and UpperChest 54, and any number
        /// from 55 up has no name here.
        /// </summary>
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest,
    }
}
