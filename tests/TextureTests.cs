/*
 * Checks texture-related export. It covers how the build target and the directional light's bake
 * type pick the lightmap encoding, how reflection probes and cubemap faces come out as vertically
 * flipped PNGs, how alpha is detected in PNG bytes, and which enclosing reflection probe is given
 * to each renderer. Decoded and Png convert between pixels and PNG bytes with Unity's image
 * conversion, so expected colors can be compared directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using HELMediator.ImageModule;
using HELMediator.ProvideModule;
using UnityEditor;
using UnityEngine;
using Xunit;
using N = System.Numerics;

namespace HELMediator.Tests
{
    public class TextureTests : SceneTest
    {
        /// <summary>
        /// LoadImage resizes this 1x1 texture to the PNG's own size.
        /// </summary>
        private static Color32[] Decoded(byte[] png)
        {
            var texture = new Texture2D(1, 1);
            Assert.True(ImageConversion.LoadImage(texture, png));
            return texture.GetPixels32();
        }

        private static byte[] Png(params Color32[] pixels)
        {
            // All the given pixels go into a single row.
            var texture = new Texture2D(pixels.Length, 1);
            texture.SetPixels32(pixels);
            return texture.EncodeToPNG();
        }

        private ReflectionProbe Probe(string name, GameObject parent, float x, float size = 10)
        {
            var probe = Node(name, parent, x).AddComponent<ReflectionProbe>();
            (probe.hdr, probe.size) = (false, new Vector3(size, size, size));
            return probe;
        }

        [Fact]
        public async Task ExportsLightmapsAndTheDirectionalLight()
        {
            var root = Node("Root");
            var light = Node("Sun", root).AddComponent<Light>();
            light.type = LightType.Directional;
            var lightmap = new Texture2D(2, 1);
            lightmap.SetPixels32(new[] { new Color32(100, 50, 0, 128), new Color32(10, 20, 30, 255) });
            LightmapSettings.lightmaps = new[] { new LightmapData { lightmapColor = lightmap } };
            // The first export runs for Android with the light's bake type left as created, and is
            // expected to use RGBM and the directional light.
            EditorUserBuildSettings.activeBuildTarget = BuildTarget.Android;

            var rgbm = (IHEOLightmapComponent)(await Export(root)).GetHEOComponentList()[0];
            // The second export, with a baked light and a Windows target, is expected to use
            // Exponential and no directional light.
            light.lightmapBakeType = LightmapBakeType.Baked;
            EditorUserBuildSettings.activeBuildTarget = BuildTarget.StandaloneWindows64;
            var exponential = (IHEOLightmapComponent)(await Export(root)).GetHEOComponentList()[0];

            Assert.Equal((1, true, LightMapEncodeType.RGBM), (rgbm.InternalDataStorage.Get<int>("NumOfLightmap"), rgbm.InternalDataStorage.Get<bool>("UseDirectionlLight"), rgbm.InternalDataStorage.Get<LightMapEncodeType>("LightMapEncoding")));
            // RGBM is expected to turn (100, 50, 0, 128) into (177, 152, 127, 255) and to leave
            // the opaque second pixel as it is.
            Assert.Equal(new[] { new Color32(177, 152, 127, 255), new Color32(10, 20, 30, 255) }, Decoded(HELLightmapProvider.GetPNGBinary(rgbm, 0)));
            Assert.Equal((false, LightMapEncodeType.Exponential), (exponential.InternalDataStorage.Get<bool>("UseDirectionlLight"), exponential.InternalDataStorage.Get<LightMapEncodeType>("LightMapEncoding")));
            // Exponential encoding keeps the lightmap's pixels unchanged.
            Assert.Equal(lightmap.GetPixels32(), Decoded(HELLightmapProvider.GetPNGBinary(exponential, 0)));
        }

        [Fact]
        public async Task ExportsReflectionProbesAndCubeMapsAsFlippedPngs()
        {
            var cubemap = new Cubemap(128);
            // Each 128x128 face has red = face / 5, green = column / 127 and blue = row / 127.
            var faces = Enumerable.Range(0, 6).Select(face => Enumerable.Range(0, 128 * 128).Select(i => new Color(face / 5f, i % 128 / 127f, i / 128 / 127f)).ToArray()).ToArray();
            for (int face = 0; face < 6; face++)
                cubemap.SetPixels(faces[face], (CubemapFace)face);
            // Output row r comes from source row 127 - r. For example, output pixel 0 reads source
            // index 127 * 128 = 16256.
            var flipped = faces.Select(face => Enumerable.Range(0, 128 * 128).Select(i => (Color32)face[(127 - i / 128) * 128 + i % 128]).ToArray());
            var root = Node("Root");
            var probe = Probe("Probe", root, 0, 4);
            // The resolution setting was changed after baking.
            (probe.boxProjection, probe.center, probe.bakedTexture, probe.resolution) = (true, new Vector3(0, 1, 0), cubemap, 256);
            var material = new Material(new Shader("Sky", ("_Cube", UnityEngine.Rendering.ShaderPropertyType.Texture)));
            material.SetTexture("_Cube", cubemap);
            var sky = Node("Sky", root);
            // A one-vertex mesh only carries the material that holds the cubemap.
            sky.AddComponent<MeshFilter>().sharedMesh = NewMesh(new Vector3[1]);
            sky.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };

            var children = (await Export(root)).GetChildObjectList();
            var heoProbe = children[0].GetHEOComponentList().OfType<IHEOReflectionProbeComponent>().Single();
            var cubeData = Storage<IHEORendererComponent>(children[1]).Get<CHEOMeshRenderer>("HEOMeshRenderer").Materials[0].TextureCubes["_Cube"].Data;

            var storage = heoProbe.InternalDataStorage;
            Assert.Equal((probe.GetInstanceID(), true, 8), (storage.Get<int>("InstanceID"), storage.Get<bool>("UseBoxProjection"), storage.Get<int>("MipmapCount")));
            // The probe sits at the origin with center (0, 1, 0) and size 4.
            Assert.Equal((N.Vector3.UnitY, N.Vector3.One * 4), (storage.Get<N.Vector3>("Center"), storage.Get<N.Vector3>("Size")));
            Assert.Equal(flipped, heoProbe.GetPNGBinaryList().Select(Decoded));
            // The same cubemap, reached through the material, yields the same flipped PNGs.
            Assert.Equal(flipped, cubeData.ReadBinaryList().Select(Decoded));
            probe.hdr = true;
            Assert.StartsWith("HDR Error", (await Assert.ThrowsAsync<Exception>(() => Export(root))).Message);
        }

        [Fact]
        public void FindsAlphaInPngs()
        {
            // Every pixel at alpha 255 means no alpha is found, while a single 254 counts as
            // alpha.
            Assert.False(HELImage.IsExistAlphaPixelPNG(Png(new Color32(1, 2, 3, 255), new Color32(0, 0, 0, 255)), 2, 1));
            Assert.True(HELImage.IsExistAlphaPixelPNG(Png(new Color32(1, 2, 3, 255), new Color32(0, 0, 0, 254)), 2, 1));
            // Bytes that do not decode as a PNG are reported as having alpha.
            Assert.True(HELImage.IsExistAlphaPixelPNG(new byte[] { 1, 2, 3 }, 2, 1));
        }

        [Fact]
        public async Task GivesARendererTheClosestProbeThatMeetsIt()
        {
            var root = Node("Root");
            // Near at x = 0 spans -5 to 5, and Far at x = 20 spans 15 to 25.
            var near = Probe("Near", root, 0);
            Probe("Far", root, 20);
            // The disabled probe sits exactly on the renderers at x = 1 and must be passed over.
            Probe("Disabled", root, 1).enabled = false;
            var standard = new Material(new Shader("Standard"));
            GameObject Renderer(string name, float x, Material material)
            {
                var node = Node(name, root, x);
                // The bounds are a unit box centered on the node.
                node.AddComponent<MeshFilter>().sharedMesh = NewMesh(new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0) });
                node.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
                return node;
            }
            // Only "Lit" is expected to get a probe. NoReflection opts out, Unlit is excluded by
            // its shader, and Outside at x = 50 lies in no probe.
            Renderer("Lit", 1, new Material(new Shader("VCC/Standard")));
            Renderer("NoReflection", 1, standard).AddComponent<HEOReflectionProbeDetectType>().ObjectType = EHEOReflectionProbeDetectType.HEO_REFLECTION_PROBE_DETECT_TYPE_NO_REFLECTION;
            Renderer("Unlit", 1, new Material(new Shader("Unlit/Color")));
            Renderer("Outside", 50, standard);

            // The first three children are the probes, so Skip(3) leaves the four renderers.
            var closest = (await Export(root)).GetChildObjectList().Skip(3).Select(node => Storage<IHEORendererComponent>(node).Get<IHEOReflectionProbeComponent>("ClosestHEOReflectionProbe")).ToArray();

            Assert.Equal(near.GetInstanceID(), closest[0].InternalDataStorage.Get<int>("InstanceID"));
            // The last three renderers are expected to store null.
            Assert.Equal(new IHEOReflectionProbeComponent[3], closest.Skip(1));
        }
    }
}
