/*
 * Exercises the exporter's renderer path. Each test builds a small scene under a root with the
 * SceneTest helpers, runs Export, and reads the resulting child objects by position. It then
 * checks what each renderer component put in its internal data storage: plain and skinned mesh
 * data, a bind-pose count mismatch, captured material properties, and the vertex buffer with blend
 * shape frames. Children come back in the order their nodes were created under the root, so
 * reordering the Node calls changes which child each assertion checks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using N = System.Numerics;

namespace HELMediator.Tests
{
    public class RendererTests : SceneTest
    {
        /// <summary>
        /// Four corners of a unit square in the z = 0 plane; the triangles 0,1,2 and 0,2,3 together
        /// cover it.
        /// </summary>
        private static readonly Vector3[] s_Quad = { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0) };

        [Fact]
        public async Task ExportsMeshAndSkinnedRenderers()
        {
            var root = Node("Root");
            var plain = Node("Plain", root);
            // One submesh made of both triangles; the same mesh object also backs the disabled
            // renderer below.
            var mesh = NewMesh(s_Quad, new[] { 0, 1, 2, 0, 2, 3 });
            plain.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = plain.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material(new Shader("Standard")) };
            // These lightmap values are expected back unchanged on the exported renderer,
            // converted to System.Numerics types.
            renderer.lightmapIndex = 2;
            renderer.lightmapScaleOffset = new Vector4(0.5f, 0.5f, 0.25f, 0);
            var skinned = Node("Skinned", root);
            var disabled = Node("Disabled", root);
            disabled.AddComponent<MeshFilter>().sharedMesh = mesh;
            // Storage uses First, so the disabled node must still carry a renderer component, but
            // that component is expected to hold neither renderer entry.
            disabled.AddComponent<MeshRenderer>().enabled = false;
            // Both bones hang off the root at y = 1 and y = 2, so they become children 3 and 4,
            // after Disabled.
            var bones = new[] { Node("BoneA", root, 0, 1, 0), Node("BoneB", root, 0, 2, 0) };
            // The skinned mesh uses a one-triangle submesh.
            Skin(skinned, NewMesh(s_Quad, new[] { 0, 1, 2 }), bones);
            // A skinned renderer with no mesh; the export is expected to finish without throwing
            // despite it.
            Node("NoMesh", root).AddComponent<SkinnedMeshRenderer>();

            // The children are Plain, Skinned and Disabled at indices 0 to 2, then the bones and
            // NoMesh.
            var children = (await Export(root)).GetChildObjectList();

            var heoRenderer = Storage<IHEORendererComponent>(children[0]).Get<CHEOMeshRenderer>("HEOMeshRenderer");
            Assert.Equal((2, new N.Vector4(0.5f, 0.5f, 0.25f, 0)), (heoRenderer.LightmapIndex, heoRenderer.LightmapScaleOffset));
            var heoMesh = heoRenderer.Mesh;
            // The instance ID is the Unity mesh's own, while the name comes from the GameObject
            // "Plain". UseLightmap is true because a lightmap index was set, and a plain renderer
            // has no bones.
            Assert.Equal((mesh.GetInstanceID(), true, 0, "Plain"), (heoMesh.MeshInstanceID, heoMesh.UseLightmap, heoMesh.Bones.Length, heoMesh.Name));
            Assert.Equal("Standard", heoMesh.Materials.Single().ShaderName);
            // The mesh keeps a back-reference to the very renderer component found on the node,
            // not a copy.
            Assert.Same(children[0].GetHEOComponentList().OfType<IHEORendererComponent>().Single(), heoMesh.Renderer);
            var skinStorage = Storage<IHEORendererComponent>(children[1]);
            // A skinned node stores only the skinned entry, never the plain one.
            Assert.Null(skinStorage.Get<CHEOMeshRenderer>("HEOMeshRenderer"));
            var heoSkin = skinStorage.Get<CHEOSkinnedMeshRenderer>("HEOSkinnedMeshRenderer");
            // The skinned renderer's lightmap index was never set and reads -1, and its mesh then
            // reports no lightmap.
            Assert.Equal((-1, false), (heoSkin.LightmapIndex, heoSkin.Mesh.UseLightmap));
            Assert.Equal(new[] { "BoneA", "BoneB" }, heoSkin.Bones.Select(bone => bone.Name));
            Assert.Equal(bones[1].GetInstanceID(), heoSkin.Bones[1].InstanceID);
            // BoneB sits at (0, 2, 0) under a root at the origin, so its matrix is expected to be
            // a pure translation by 2 along Y.
            Assert.Equal(N.Matrix4x4.CreateTranslation(0, 2, 0), heoSkin.Bones[1].Matrix);
            // The renderer and its mesh share one bone array instance.
            Assert.Same(heoSkin.Bones, heoSkin.Mesh.Bones);
            var disabledStorage = Storage<IHEORendererComponent>(children[2]);
            Assert.Null(disabledStorage.Get<CHEOMeshRenderer>("HEOMeshRenderer"));
            Assert.Null(disabledStorage.Get<CHEOSkinnedMeshRenderer>("HEOSkinnedMeshRenderer"));
        }

        [Fact]
        public async Task FailsWhenBonesAndBindPosesDiffer()
        {
            var root = Node("Root");
            // Skin writes one bind pose per bone, giving two here.
            var skin = Skin(Node("Skinned", root), NewMesh(s_Quad), Node("BoneA", root), Node("BoneB", root));
            // Trimming to one bind pose makes the count disagree with the two bones.
            skin.sharedMesh.bindposes = skin.sharedMesh.bindposes.Take(1).ToArray();

            Exception error = null;
            // Log only returns if its action completes, so the expected throw is caught inside the
            // action and handed out through the captured variable.
            var log = await Log(async () => error = await Assert.ThrowsAsync<Exception>(() => Export(root)));

            // The thrown message is generic, and only the console log names the cause and the
            // object, so both are checked.
            Assert.Equal("[Error] HELRenderer - Failed to initialize.", error.Message);
            Assert.Contains("does not match the number of bind poses. Invalid Object Name: Skinned", log);
        }

        [Fact]
        public async Task ExportsTheMaterialList()
        {
            var root = Node("Root");
            var node = Node("Node", root);
            // Two submeshes, so the renderer takes two materials.
            node.AddComponent<MeshFilter>().sharedMesh = NewMesh(s_Quad, new[] { 0, 1, 2 }, new[] { 0, 2, 3 });
            // One property for each ShaderPropertyType. _Empty is declared but left unset, to
            // check that unset texture slots are skipped.
            var shader = new Shader("Standard", ("_Color", ShaderPropertyType.Color), ("_Offset", ShaderPropertyType.Vector), ("_Glossiness", ShaderPropertyType.Float),
                ("_Metallic", ShaderPropertyType.Range), ("_Mode", ShaderPropertyType.Int), ("_MainTex", ShaderPropertyType.Texture), ("_Cube", ShaderPropertyType.Texture), ("_Empty", ShaderPropertyType.Texture));
            var material = new Material(shader) { name = "Body", shaderKeywords = new[] { "_EMISSION" } };
            material.SetColor("_Color", new Color(1, 0.5f, 0));
            material.SetVector("_Offset", new Vector4(1, 2, 3, 4));
            material.SetFloat("_Glossiness", 0.25f);
            material.SetFloat("_Metallic", 0.75f);
            material.SetInt("_Mode", 3);
            // Saving the texture as an asset gives it a path, and the exporter is then expected to
            // record that path instead of pixel data.
            var texture = new Texture2D(1, 1) { wrapMode = TextureWrapMode.Clamp };
            AssetDatabase.CreateAsset(texture, "Assets/Body.png");
            material.SetTexture("_MainTex", texture);
            material.SetTextureScale("_MainTex", new Vector2(2, 3));
            material.SetTextureOffset("_MainTex", new Vector2(0.5f, 0));
            // The cubemap is never saved, so it has an empty path, embedded data and the default
            // Repeat wrap mode.
            material.SetTexture("_Cube", new Cubemap(1));
            var custom = new Material(new Shader("Custom/Toon"));
            node.AddComponent<MeshRenderer>().sharedMaterials = new[] { material, custom };
            // Naming the second material in HEOCustomShader is what makes IsUseCustomShader true
            // for it.
            node.AddComponent<HEOCustomShader>().material = custom;

            var materials = Storage<IHEORendererComponent>((await Export(root)).GetChildObjectList()[0]).Get<CHEOMeshRenderer>("HEOMeshRenderer").Materials;

            var body = materials[0];
            Assert.Equal((material.GetInstanceID(), "Body", EHEOShaderType.HEO_SHADER_STANDARD, false), (body.InstanceID, body.Name, body.GetShaderType(), body.IsUseCustomShader()));
            // The color was set with three components, so alpha takes its default of 1.
            Assert.Equal(new N.Vector4(1, 0.5f, 0, 1), body.ColorProperties["_Color"]);
            Assert.Equal(new N.Vector4(1, 2, 3, 4), body.VectorProperties["_Offset"]);
            Assert.Equal((0.25f, 0.75f), (body.FloatProperties["_Glossiness"], body.FloatProperties["_Metallic"]));
            Assert.Equal(3, body.IntProperties["_Mode"]);
            Assert.Equal((new N.Vector2(2, 3), new N.Vector2(0.5f, 0)), (body.TexScaleProperties["_MainTex"], body.TexOffsetProperties["_MainTex"]));
            var mainTex = body.Texture2Ds["_MainTex"];
            // For an asset texture, Data stays null and the path and clamp wrap mode carry over.
            Assert.Equal((EHEOTextureShape.HEO_TEXTURE_SHAPE_2D, "Assets/Body.png", EHEOTextureWrapMode.HEO_TEXTURE_WRAP_MODE_CLAMP, null), (mainTex.Shape, mainTex.Path, mainTex.WrapMode, mainTex.Data));
            var cube = body.TextureCubes["_Cube"];
            Assert.Equal((EHEOTextureShape.HEO_TEXTURE_SHAPE_CUBE, "", EHEOTextureWrapMode.HEO_TEXTURE_WRAP_MODE_REPEAT), (cube.Shape, cube.Path, cube.WrapMode));
            Assert.NotNull(cube.Data);
            // The unset _Empty slot leaves no scale entry.
            Assert.False(body.TexScaleProperties.ContainsKey("_Empty"));
            Assert.True(body.ShaderKeywords["_EMISSION"]);
            // A shader not named "Standard" maps to the OTHER type.
            Assert.Equal((EHEOShaderType.HEO_SHADER_OTHER, true), (materials[1].GetShaderType(), materials[1].IsUseCustomShader()));
        }

        [Fact]
        public async Task CreatesTheVertexBufferAndBlendShapeFrames()
        {
            var root = Node("Root");
            var node = Node("Node", root);
            var mesh = NewMesh(s_Quad, new[] { 0, 1, 2 }, new[] { 0, 2, 3 });
            // uv is (x, y) and uv2 is swapped to (y, x), so vertex 1 at (0, 1, 0) gets uv (0, 1)
            // and uv2 (1, 0), as checked below.
            mesh.uv = s_Quad.Select(v => new Vector2(v.x, v.y)).ToArray();
            mesh.uv2 = s_Quad.Select(v => new Vector2(v.y, v.x)).ToArray();
            // Blue is x * 10, so vertex 2 at (1, 1, 0) gets blue 10.
            mesh.colors32 = s_Quad.Select(v => new Color32(255, 0, (byte)(v.x * 10), 128)).ToArray();
            var up = Enumerable.Repeat(new Vector3(0, 1, 0), 4).ToArray();
            // A frame at weight 100 whose vertex and tangent deltas all point up and whose normal
            // deltas are zero.
            mesh.AddBlendShapeFrame("Smile", 100, up, new Vector3[4], up);
            node.AddComponent<MeshFilter>().sharedMesh = mesh;
            var bumpy = new Material(new Shader("Standard", ("_BumpMap", ShaderPropertyType.Texture)));
            bumpy.SetTexture("_BumpMap", new Texture2D(1, 1));
            node.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(new Shader("Standard")), bumpy };
            var heoRenderer = Storage<IHEORendererComponent>((await Export(root)).GetChildObjectList()[0]).Get<CHEOMeshRenderer>("HEOMeshRenderer");

            // Draco is disabled, so the buffer keeps the plain arrays asserted below.
            var buffer = await heoRenderer.Mesh.Renderer.CreateVertexBuffer(new HEODracoSettings(false, 0, 0, 0, 0), null, false, null, 0, heoRenderer.Materials);

            Assert.False(buffer.useDracoComp);
            // Positions carry over without any axis change, so (1, 1, 0) appears as One minus
            // UnitZ.
            Assert.Equal(new[] { N.Vector3.Zero, N.Vector3.UnitY, N.Vector3.One - N.Vector3.UnitZ, N.Vector3.UnitX }, buffer.Vertices);
            Assert.Equal(Enumerable.Repeat(-N.Vector3.UnitZ, 4), buffer.Normals);
            Assert.Equal(Enumerable.Repeat(new N.Vector4(1, 0, 0, -1), 4), buffer.Tangents);
            Assert.Equal(new N.Vector2(0, 1), buffer.UV[1]);
            Assert.Equal(new N.Vector2(1, 0), buffer.UV2[1]);
            Assert.Equal((255, 0, 10, 128), (buffer.Colors[2].R, buffer.Colors[2].G, buffer.Colors[2].B, buffer.Colors[2].A));
            // The mesh is not skinned, so it has no bone weights.
            Assert.Empty(buffer.BoneWeights);
            Assert.Equal((2, 4), (buffer.SubMeshCount, buffer.VertexCount));
            Assert.Equal(new[] { 0, 2, 3 }, buffer.IndicesList[1]);
            Assert.Equal((1, "Smile"), (buffer.BlendShapeCount, buffer.BlendShapeNames.Single()));
            // These arrays are sized to the four vertices and filled by the call below for blend
            // shape 0, frame 0.
            var (vertices, normals, tangents) = (new N.Vector3[4], new N.Vector3[4], new N.Vector3[4]);
            Assert.True(heoRenderer.Mesh.Renderer.GetBlendShapeFrameVertices(0, 0, vertices, normals, tangents));
            // The deltas come back as given at frame creation: up for vertices and tangents, zero
            // for normals.
            Assert.All(vertices.Concat(tangents), delta => Assert.Equal(N.Vector3.UnitY, delta));
            Assert.All(normals, delta => Assert.Equal(N.Vector3.Zero, delta));
        }
    }
}
