/*
 * Records scene lightmap settings in a lightmap component's storage and exports each lightmap as
 * PNG bytes. Provide stores the lightmap count and whether an active realtime directional light
 * exists. It also picks RGBM encoding for Android build targets and Exponential for all others.
 * GetPNGBinary reads that encoding back, so Provide must run first on the same component.
 */
using UnityEditor;
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    public class HELLightmapProvider
    {
        public static bool Provide(IHEOLightmapComponent heoLightmap)
        {
            heoLightmap.InternalDataStorage.Add<int>("NumOfLightmap", LightmapSettings.lightmaps.Length);
            Light[] lights = GameObject.FindObjectsOfType(typeof(Light)) as Light[];

            bool useDirectionalLight = false;
            foreach (Light light in lights)
            {
                // The search stops after the first active realtime directional light. The flag is
                // stored only when one is found, so the key is absent otherwise.
                if (useDirectionalLight)
                    break;
                if ((light.isActiveAndEnabled == true) && light.type == LightType.Directional && light.lightmapBakeType == LightmapBakeType.Realtime)
                {
                    useDirectionalLight = true;
                    heoLightmap.InternalDataStorage.Add<bool>("UseDirectionlLight", useDirectionalLight);
                }
            }

            if (UnityEditor.EditorUserBuildSettings.activeBuildTarget == BuildTarget.Android)
                heoLightmap.InternalDataStorage.Add<LightMapEncodeType>("LightMapEncoding", LightMapEncodeType.RGBM);
            else
                heoLightmap.InternalDataStorage.Add<LightMapEncodeType>("LightMapEncoding", LightMapEncodeType.Exponential);
            return true;
        }

        public static byte[] GetPNGBinary(IHEOLightmapComponent heoLightmap, int lightmapIndex)
        {
            // lightmapIndex must be below the count stored by Provide.
            Texture2D lightmap = LightmapSettings.lightmaps[lightmapIndex].lightmapColor;
            var lightMapEncodeType = heoLightmap.InternalDataStorage.Get<LightMapEncodeType>("LightMapEncoding");
            return createReadableTexture2D(lightmap, lightMapEncodeType).EncodeToPNG();
        }

        /// <summary>
        /// Copies the texture through a temporary linear render texture and ReadPixels, so even a
        /// texture not marked readable can be encoded. The previously active render texture is
        /// restored and the temporary one released before returning.
        /// </summary>
        private static Texture2D createReadableTexture2D(Texture2D texture2d, LightMapEncodeType EncodeType)
        {
            RenderTexture renderTexture = RenderTexture.GetTemporary(
                texture2d.width,
                texture2d.height,
                0,
                RenderTextureFormat.Default,
                RenderTextureReadWrite.Linear);

            Graphics.Blit(texture2d, renderTexture);
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = renderTexture;
            Texture2D readableTextureCopy = new Texture2D(texture2d.width, texture2d.height);
            readableTextureCopy.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            Color32[] pixels = readableTextureCopy.GetPixels32();
            if (EncodeType == LightMapEncodeType.RGBM)
            {
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Each channel is pulled toward 255 by (255 - a) / 255 in integer math, and
                    // alpha is then forced to 255. Example: r = 100 stays 100 at a = 255, becomes
                    // 255 at a = 0, and becomes 100 + 155 * 127 / 255 = 177 at a = 128. The sum
                    // never exceeds 255, so the byte cast cannot overflow.
                    pixels[i].r = (byte)(pixels[i].r + (255 - pixels[i].r) * (255 - pixels[i].a) / 255);
                    pixels[i].g = (byte)(pixels[i].g + (255 - pixels[i].g) * (255 - pixels[i].a) / 255);
                    pixels[i].b = (byte)(pixels[i].b + (255 - pixels[i].b) * (255 - pixels[i].a) / 255);
                    pixels[i].a = 255;
                }
            }
            readableTextureCopy.SetPixels32(pixels);
            readableTextureCopy.Apply();
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(renderTexture);
            return readableTextureCopy;
        }

    }
}
