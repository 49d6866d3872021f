/*
 * Copies a Unity reflection probe's settings into an exporter component's key-value storage, and
 * turns the probe's baked cubemap into PNG images. Provide stores the probe's ID, box projection,
 * bounds and a mip count derived from its resolution, then rejects HDR probes by throwing.
 * GetPNGBinaryList reads the six cube faces, flips each one vertically and encodes it as PNG.
 */
using UnityEngine;
using HEOExporter.HEOComponent;
using System.Collections.Generic;
using System;
using Vector3 = System.Numerics.Vector3;

namespace HELMediator.ProvideModule
{
    public class HELReflectionProbeProvider
    {
        public static bool Provide(IHEOReflectionProbeComponent heoReflectionProbe, ReflectionProbe reflectionProbe)
        {
            // A null probe skips every storage write and still returns true.
            if (reflectionProbe != null)
            {
                heoReflectionProbe.InternalDataStorage.Add("InstanceID", reflectionProbe.GetInstanceID());
                heoReflectionProbe.InternalDataStorage.Add("UseBoxProjection", reflectionProbe.boxProjection);
                heoReflectionProbe.InternalDataStorage.Add("Center", new Vector3(reflectionProbe.center.x, reflectionProbe.center.y, reflectionProbe.center.z));
                heoReflectionProbe.InternalDataStorage.Add("Size", new Vector3(reflectionProbe.size.x, reflectionProbe.size.y, reflectionProbe.size.z));
                int mipmapCount = 1;
                // The baked texture's width is used when one exists; otherwise the probe's
                // configured resolution is used.
                int resolution = reflectionProbe.bakedTexture ? reflectionProbe.bakedTexture.width : reflectionProbe.resolution;
                // Counts the halvings down to 1 plus the base level: 128 halves through 64, 32,
                // 16, 8, 4, 2 and 1, giving 8.
                while (resolution > 1)
                {
                    resolution /= 2;
                    mipmapCount++;
                }
                heoReflectionProbe.InternalDataStorage.Add("MipmapCount", mipmapCount);
                // This check runs after the storage writes, so those values remain stored when the
                // exception is thrown.
                if (reflectionProbe.hdr)
                {
                    throw new Exception("HDR Error: リフレクションプローブ (" + reflectionProbe.name + ")のHDRにチェックが入っています。CubeMapが暗くなる恐れがあるのでHDRのチェックを外しリフレクションプローブのベイクをやり直してください。");
                }
            }

            return true;
        }

        //教えていただいた反転手法は勉強になります… https://forum.unity.com/threads/reflection-probe-flip-side-issue-upside-down.489648/ 
        public static List<byte[]> GetPNGBinaryList(ReflectionProbe reflectionProbe)
        {
            List<byte[]> pngBinaryList = new List<byte[]>();
            var bakedTexture = reflectionProbe.bakedTexture as Cubemap;
            var resolution = bakedTexture.width;
            for (int i = 0; i < 6; i++)
            {
                var colors = bakedTexture.GetPixels((CubemapFace)i);
                if (colors == null || colors.Length == 0)
                {
                    // Empty faces are logged and skipped, so the list can hold fewer than six
                    // images.
                    Debug.Log("colors empty");
                }
                else
                {
                    var flippedColors = new Color[colors.Length];
                    for (int row = 0; row < resolution; row++)
                    {
                        for (int col = 0; col < resolution; col++)
                        {
                            // Row r moves to row resolution-1-r with columns unchanged; with
                            // resolution 4, row 0 becomes row 3.
                            flippedColors[(resolution - row - 1) * resolution + col] = colors[row * resolution + col];
                        }
                    }

                    var texture = new Texture2D(resolution, resolution);
                    texture.SetPixels(flippedColors);
                    texture.Apply();

                    pngBinaryList.Add(texture.EncodeToPNG());
                }
            }

            return pngBinaryList;
        }
    }
}
