/*
 * Converts Unity renderers on a GameObject into HEO export data and turns their meshes into vertex
 * buffers. Provide looks at a SkinnedMeshRenderer, or else a MeshRenderer with a MeshFilter. It
 * builds one CHEOMaterial per material slot, picks a reflection probe, and stores the renderer
 * description and probe in the component's InternalDataStorage. It also hands the shared mesh back
 * through its ref parameter. That mesh can then be copied into System.Numerics lists by
 * CreateVertexBuffer, or compressed by CreateDracoVertexBuffer. The compressed path remaps bone
 * weights, writes them onto the mesh for the encoder, calls a Draco encoder found only by
 * reflection, then restores the original weights. When no encoder type, matching method or result
 * is found, the uncompressed buffer is returned instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using Numerics = System.Numerics;
using UnityEngine.Rendering;
using Unity.Collections;
using HEOExporter;
using HEOExporter.Common;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using HELMediator.HELComponentModule;

namespace HELMediator.ProvideModule
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state. Call order matters only
    /// inside CreateDracoVertexBuffer, where the mesh's bone weights are swapped out and then put
    /// back around the encode step.
    /// </summary>
    public class HELRendererProvider
    {
        /// <summary>
        /// Rendererの情報を提供
        /// </summary>
        /// <param name="heoRenderer"></param>
        /// <param name="gameObject"></param>
        /// <param name="exportRootObject"></param>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static bool Provide(IHEORendererComponent heoRenderer, GameObject gameObject, GameObject exportRootObject, ref Mesh mesh)
        {
            // A SkinnedMeshRenderer takes priority, so any MeshRenderer on the same object is then
            // ignored. Returning true means "nothing to export", not success: a disabled renderer
            // or a missing sharedMesh returns true with the ref mesh unchanged. Only the bone and
            // bind pose count mismatch below returns false.
            if (gameObject.GetComponent<SkinnedMeshRenderer>() != null)
            {
                var skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
                if (!skinnedMeshRenderer.enabled)
                {
                    return true;
                }
                if (!skinnedMeshRenderer.sharedMesh)
                    return true;
                // bones and bindposes are parallel arrays, so bones[i] pairs with bindposes[i].
                // The length check below must pass before the loop indexes both arrays with the
                // same i.
                var bones = skinnedMeshRenderer.bones;
                var bindPoses = skinnedMeshRenderer.sharedMesh.bindposes;
                var helBones = new HELBone[bones.Length];
                if (bones.Length != bindPoses.Length)
                {
                    Debug.LogErrorFormat("[Error] The number of bones referenced by the mesh does not match the number of bind poses. Invalid Object Name: {0}", skinnedMeshRenderer.name);
                    return false;
                }
                for (int i = 0; i < bones.Length; i++)
                {
                    var bone = bones[i];
                    // The bind pose is inverted and then transposed. Unity's Matrix4x4 stores mRC
                    // as row R, column C, and the System.Numerics constructor takes M11..M44 row
                    // by row. Copying m00, m01 … m33 in order therefore keeps the transposed
                    // matrix, which fits System.Numerics' row-vector layout.
                    var invTranspose = bindPoses[i].inverse.transpose;
                    // A null bone leaves a null slot in helBones, so bone indices stay aligned
                    // with the mesh's bone weights instead of shifting.
                    if (bone != null)
                        helBones[i] = new HELBone(bone.gameObject.name, new Numerics.Matrix4x4(invTranspose.m00, invTranspose.m01, invTranspose.m02, invTranspose.m03, invTranspose.m10, invTranspose.m11, invTranspose.m12, invTranspose.m13, invTranspose.m20, invTranspose.m21, invTranspose.m22, invTranspose.m23, invTranspose.m30, invTranspose.m31, invTranspose.m32, invTranspose.m33), bone.gameObject.GetInstanceID());
                }
                var materials = skinnedMeshRenderer.sharedMaterials;
                var heoMaterialList = new CHEOMaterial[materials.Length];
                var heoCustomShaders = new List<IHEOCustomShaderComponent>();
                // GetComponents with the interface type returns every component on this GameObject
                // that implements it. Each result is cast back to the interface so the list can be
                // handed to CreateHEOMaterialList.
                foreach (var heoCustomShader in gameObject.GetComponents(typeof(IHEOCustomShaderComponent)))
                {
                    heoCustomShaders.Add(heoCustomShader as IHEOCustomShaderComponent);
                }
                // Fills heoMaterialList in place, one entry per material slot, with null slots
                // left null. This must happen before the probe lookup, because that lookup reads
                // shader types from the filled entries.
                CreateHEOMaterialList(materials, heoCustomShaders, ref heoMaterialList);
                // A null result (opted out, no reflection-using shader, no active probe, or no
                // overlapping bounds) just means no "ClosestHEOReflectionProbe" entry is stored.
                var closestHEOref  = GetClosestHEOReflectionProbe(skinnedMeshRenderer, ref exportRootObject, heoMaterialList);
                if (closestHEOref != null)
                {
                    heoRenderer.InternalDataStorage.Add<IHEOReflectionProbeComponent>("ClosestHEOReflectionProbe", closestHEOref);
                }
                // The shared asset mesh, not a per-renderer instance, is handed back through the
                // ref parameter. Reading sharedMesh does not instantiate a copy.
                mesh = skinnedMeshRenderer.sharedMesh;
                if (!mesh)
                    return true;
                // Unity uses a lightmapIndex of -1 for a renderer without a lightmap, so CHEOMesh
                // gets a boolean from that test. The same helBones array goes to both the mesh and
                // the renderer, and lightmapScaleOffset is copied component by component.
                var heoSkinnedMeshRenderer = new CHEOSkinnedMeshRenderer(new CHEOMesh(mesh.GetInstanceID(), skinnedMeshRenderer.lightmapIndex != -1, helBones, heoMaterialList, gameObject.name, heoRenderer), heoMaterialList, skinnedMeshRenderer.lightmapIndex, new Numerics.Vector4(skinnedMeshRenderer.lightmapScaleOffset.x, skinnedMeshRenderer.lightmapScaleOffset.y, skinnedMeshRenderer.lightmapScaleOffset.z, skinnedMeshRenderer.lightmapScaleOffset.w), helBones);
                // The skinned branch stores under "HEOSkinnedMeshRenderer" and the static branch
                // under "HEOMeshRenderer". A reader can tell which kind was exported by which key
                // is present.
                heoRenderer.InternalDataStorage.Add<CHEOSkinnedMeshRenderer>("HEOSkinnedMeshRenderer", heoSkinnedMeshRenderer);
            }
            else
            {
                // Without a skinned renderer, an enabled MeshRenderer and a MeshFilter are both
                // required. If either is missing, true is returned without touching the ref mesh
                // or the storage.
                var meshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (meshRenderer == null)
                    return true;
                if (!meshRenderer.enabled)
                    return true;
                var meshFilter = gameObject.GetComponent<MeshFilter>();

                // With no MeshFilter, control falls through to the final return true, so materials
                // and probe are not processed either.
                if (meshFilter != null)
                {
                    var materials = meshRenderer.sharedMaterials;
                    var heoMaterialList = new CHEOMaterial[materials.Length];
                    var heoCustomShaders = new List<IHEOCustomShaderComponent>();
                    foreach (var heoCustomShader in gameObject.GetComponents(typeof(IHEOCustomShaderComponent)))
                    {
                        heoCustomShaders.Add(heoCustomShader as IHEOCustomShaderComponent);
                    }
                    // MaterialListの生成.
                    CreateHEOMaterialList(materials, heoCustomShaders, ref heoMaterialList);

                    // 最も近いReflectionProbeを探して、所属コンポーネントに代入.
                    var closestHEOref  = GetClosestHEOReflectionProbe(meshRenderer, ref exportRootObject, heoMaterialList);
                    if (closestHEOref != null)
                    {
                        heoRenderer.InternalDataStorage.Add<IHEOReflectionProbeComponent>("ClosestHEOReflectionProbe", closestHEOref);
                    }
                    mesh = meshFilter.sharedMesh;
                    if (!mesh)
                        return true;
                    // A static mesh gets an empty HELBone array rather than null, so CHEOMesh
                    // always receives a bone array, here with zero entries.
                    var heoMeshRenderer = new CHEOMeshRenderer(new CHEOMesh(mesh.GetInstanceID(), meshRenderer.lightmapIndex != -1, new HELBone[0], heoMaterialList, gameObject.name, heoRenderer), heoMaterialList, meshRenderer.lightmapIndex, new Numerics.Vector4(meshRenderer.lightmapScaleOffset.x, meshRenderer.lightmapScaleOffset.y, meshRenderer.lightmapScaleOffset.z, meshRenderer.lightmapScaleOffset.w));
                    heoRenderer.InternalDataStorage.Add<CHEOMeshRenderer>("HEOMeshRenderer", heoMeshRenderer);
                }
            }
            return true;
        }

		/// <summary>
        /// 指定のブレンドシェイプから、指定のフレームで得られる変位を取得する.
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="shapeIndex"></param>
        /// <param name="frameIndex"></param>
        /// <param name="deltaVertices"></param>
        /// <param name="deltaNormals"></param>
        /// <param name="deltaTangents"></param>
        /// <returns></returns>
        public static bool GetBlendShapeFrameVertices(GameObject gameObject, int shapeIndex, int frameIndex, Numerics.Vector3[] deltaVertices, Numerics.Vector3[] deltaNormals, Numerics.Vector3[] deltaTangents)
        {
            // Each temporary Unity array takes its length from the matching caller array. The copy
            // loops below write back index by index, so the caller's arrays decide how many
            // entries are read and written.
            var unityDeltaVertices = new Vector3[deltaVertices.Length];
            var unityDeltaNormals = new Vector3[deltaNormals.Length];
            var unityDeltaTangents = new Vector3[deltaTangents.Length];

            Mesh mesh = null;

            // Renderer choice matches Provide: the skinned renderer first, otherwise the
            // MeshFilter. Unlike Provide, the MeshRenderer's enabled flag is not checked here. A
            // disabled skinned renderer or a missing mesh returns true with the output arrays left
            // untouched, so true does not mean they were filled.
            if (gameObject.GetComponent<SkinnedMeshRenderer>() != null)
            {
                var skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
                if (!skinnedMeshRenderer.enabled)
                {
                    return true;
                }
                mesh = skinnedMeshRenderer.sharedMesh;
            }
            else
            {
                var meshFilter = gameObject.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    mesh = meshFilter.sharedMesh;
                }
            }
            if (!mesh)
                return true;

            // shapeIndex and frameIndex go straight to Unity's Mesh method, with no range check in
            // this code.
            mesh.GetBlendShapeFrameVertices(shapeIndex, frameIndex, unityDeltaVertices, unityDeltaNormals, unityDeltaTangents);

            // Three separate loops convert UnityEngine.Vector3 to System.Numerics.Vector3 field by
            // field, because the three caller arrays may have different lengths.
            for (int i = 0; i < unityDeltaVertices.Length; i++)
            {
                var vertex = unityDeltaVertices[i];
                deltaVertices[i] = new Numerics.Vector3(vertex.x, vertex.y, vertex.z);
            }
            for (int i = 0; i < unityDeltaNormals.Length; i++)
            {
                var normal = unityDeltaNormals[i];
                deltaNormals[i] = new Numerics.Vector3(normal.x, normal.y, normal.z);
            }
            for (int i = 0; i < unityDeltaTangents.Length; i++)
            {
                var tangent = unityDeltaTangents[i];
                deltaTangents[i] = new Numerics.Vector3(tangent.x, tangent.y, tangent.z);
            }
            return true;
        }

        /// <summary>
        /// HELVertexBufferを作成.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static HELVertexBuffer CreateVertexBuffer(Mesh mesh)
        {
            // Each Mesh getter such as vertices or uv2 returns a new array, and an absent channel
            // yields an empty one. So a mesh without uv2 gives an empty uv2 list while vertices
            // still holds vertexCount entries. Lists are not padded to a common length.
            var vertices     = new List<Numerics.Vector3>();
            var normals      = new List<Numerics.Vector3>();
            var tangents     = new List<Numerics.Vector4>();
            var uv           = new List<Numerics.Vector2>();
            var uv2          = new List<Numerics.Vector2>();
            var colors       = new List<HELColor>();
            var boneWeights  = new List<HELBoneWeight>(); 
            foreach (var vertex in mesh.vertices)   vertices.Add(new Numerics.Vector3(vertex.x, vertex.y, vertex.z));
            foreach (var normal in mesh.normals)    normals.Add(new Numerics.Vector3(normal.x, normal.y, normal.z));
            foreach (var tangent in mesh.tangents)  tangents.Add(new Numerics.Vector4(tangent.x, tangent.y, tangent.z, tangent.w));
            foreach (var texCoord in mesh.uv)       uv.Add(new Numerics.Vector2(texCoord.x,  texCoord.y));
            foreach (var texCoord in mesh.uv2)      uv2.Add(new Numerics.Vector2(texCoord.x,  texCoord.y));
            // colors32 holds byte channels from 0 to 255, so HELColor gets byte values rather than
            // 0–1 floats as the colors property would give.
            foreach (var color in mesh.colors32)    colors.Add(new HELColor(color.r, color.g, color.b, color.a));
            foreach (var boneWeight in mesh.boneWeights)
            {
                // Bone indices are packed into a float Vector4, so boneIndex0 = 3 becomes 3.0f.
                // Weights go into a second Vector4 in the same slot order.
                var indices  = new Numerics.Vector4(boneWeight.boneIndex0, boneWeight.boneIndex1, boneWeight.boneIndex2, boneWeight.boneIndex3);
                var weights  = new Numerics.Vector4(boneWeight.weight0, boneWeight.weight1, boneWeight.weight2, boneWeight.weight3);
                boneWeights.Add(new HELBoneWeight(indices, weights));
            }
            // One index array per submesh, in submesh order, so indicesList[k] belongs to submesh
            // k.
            var  subMeshCount       = mesh.subMeshCount;
            var  indicesList        = new List<int[]>();
            for (int subMeshIndex = 0; subMeshIndex < subMeshCount; subMeshIndex++)
            {
                indicesList.Add(mesh.GetIndices(subMeshIndex));
            }
            // Only blend shape names and the count are recorded here. A shape's frame deltas can
            // be read through GetBlendShapeFrameVertices using the shape's position in this name
            // list.
            var  blendShapeCount    = mesh.blendShapeCount;
            var  vertexCount        = mesh.vertexCount;
            var  blendShapeNames    = new List<string>();
            for (int i = 0; i < blendShapeCount; i++)
            {
                blendShapeNames.Add(mesh.GetBlendShapeName(i));
            }
            return new HELVertexBuffer(vertices, normals, tangents, uv, uv2, colors, boneWeights, subMeshCount, indicesList, blendShapeCount, vertexCount, blendShapeNames);
        }

        /// <summary>
        /// 非同期でHELVertexBufferを作成.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static async Task<HELVertexBuffer> CreateDracoVertexBuffer(Mesh mesh, List<int> BoneTable, bool isHuman, CHEONodeList heoNodeList, int SelfNodeIndex, HEODracoSettings settings)
        {
            // Keeps the mesh's original weights, returned as a copy by the getter, so they can be
            // written back after encoding.
            var tmpBoneWeights = mesh.boneWeights;
            // A null result (no node list, or a mesh without bone weights) leaves the mesh's own
            // weights in place for the encoder.
            var boneWeights = RecalcHelBoneWeight(mesh, BoneTable, isHuman, heoNodeList, SelfNodeIndex);
            if (boneWeights != null)
            {
                // draco圧縮処理を行う際、BoneWeightを使用するのでここで処理する必要がある.
                mesh.boneWeights = boneWeights;
            }

            // This wrapper is returned only when encoding yields primitives. It carries the
            // compressed primitives plus the uncompressed buffer built below.
            var vertexBuffer = new HELVertexBuffer();
            vertexBuffer.useDracoComp = true;
            


            // draco圧縮処理.
            vertexBuffer.DracoPrimitiveList = await DracoEncodeMesh(mesh, settings);
            mesh.boneWeights = tmpBoneWeights; // BoneWeightが上書きされているので元に戻す.



            // Built after the weights are restored, so OriginVertexBuffer holds the mesh's
            // original bone indices rather than the remapped ones.
            var originVertexBuffer = CreateVertexBuffer(mesh);
            vertexBuffer.OriginVertexBuffer = originVertexBuffer;

            

            // A null list (no Draco package, no matching EncodeMesh, or no result) or an empty
            // list returns the plain buffer itself instead of the Draco wrapper.
            if (vertexBuffer.DracoPrimitiveList == null || vertexBuffer.DracoPrimitiveList.Count == 0)
            {
                return originVertexBuffer;
            }
            

            return vertexBuffer;
        }

        /// <summary>
        /// HumanAvatarのBoneWeightを生成したボーンまでのリストに合わせて再配分.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="BoneTable"></param>
        /// <param name="isHuman"></param>
        /// <param name="heoNodeList"></param>
        /// <param name="SelfNodeIndex"></param>
        /// <returns></returns>
        private static BoneWeight[] RecalcHelBoneWeight(Mesh mesh, List<int> BoneTable, bool isHuman, CHEONodeList heoNodeList, int SelfNodeIndex = 0)
        {
            // Returning null tells CreateDracoVertexBuffer to keep the mesh's existing weights.
            if (heoNodeList == null)
            {
                return null;
            }

            var savedList = mesh.boneWeights;
            if (savedList == null || savedList.Count() == 0)
            {
                return null;
            }

            var recalcedList = new List<BoneWeight>();

            // Human fallback: if the weight count differs from the vertex count, or BoneTable is
            // empty, the original weights are discarded. Every vertex gets all four slots set to
            // SelfNodeIndex with weight 1. For example, 3 vertices with an empty BoneTable give 3
            // identical entries.
            if (isHuman)
            {
                if (mesh.vertices.Count() != mesh.boneWeights.Count() || BoneTable.Count == 0)
                {
                    for(int vertIndex = 0; vertIndex < mesh.vertices.Count(); vertIndex++)
                    {
                        var item = new BoneWeight();
                        item.boneIndex0 = SelfNodeIndex;
                        item.boneIndex1 = SelfNodeIndex;
                        item.boneIndex2 = SelfNodeIndex;
                        item.boneIndex3 = SelfNodeIndex;

                        item.weight0 = 1;
                        item.weight1 = 1;
                        item.weight2 = 1;
                        item.weight3 = 1;

                        recalcedList.Add(item);
                    }
                    return recalcedList.ToArray();
                }
            }

            // Each bone index, a position in the renderer's bones array, is translated through
            // BoneTable while weights are copied unchanged. With BoneTable = [5, 9, 7], boneIndex0
            // = 1 becomes 9. All four slots are translated even when their weight is 0, so
            // BoneTable needs an entry for every index the mesh uses. The non-human path skips the
            // count check and yields one entry per original weight.
            foreach (var item in savedList)
            {
                var rebalancedItem = new BoneWeight();
                rebalancedItem.boneIndex0 = BoneTable[item.boneIndex0];
                rebalancedItem.boneIndex1 = BoneTable[item.boneIndex1];
                rebalancedItem.boneIndex2 = BoneTable[item.boneIndex2];
                rebalancedItem.boneIndex3 = BoneTable[item.boneIndex3];

                rebalancedItem.weight0 = item.weight0;
                rebalancedItem.weight1 = item.weight1;
                rebalancedItem.weight2 = item.weight2;
                rebalancedItem.weight3 = item.weight3;

                recalcedList.Add(rebalancedItem);
            }

            return recalcedList.ToArray();
        }

        /// <summary>
        /// CHEOMaterialListを作成.
        /// </summary>
        /// <param name="materialList"></param>
        /// <param name="heoMaterialList"></param>
        private static void CreateHEOMaterialList(Material[] materialList, List<IHEOCustomShaderComponent> heoCustomShaders, ref CHEOMaterial[] heoMaterialList)
        {
            // Maps a material instance ID to every slot index using that material. When one
            // material fills several slots, each slot gets its own CHEOMaterial, and all of them
            // can be flagged for a custom shader later.
            var dict = new Dictionary<int, List<int>>();
            for (var materialIndex = 0; materialIndex < materialList.Length; materialIndex++)
            {
                var material = materialList[materialIndex];
                // A null slot leaves heoMaterialList[materialIndex] null and adds no dict entry.
                // Later loops check for null before using an entry.
                if (material == null)
                    continue;
                var matInstanceId = material.GetInstanceID();
                var heoMaterial =
                    new CHEOMaterial(matInstanceId, material.name, material.shader.name);
                // Properties come from the shader's declared list and are read from the material
                // by name. Float and Range are both stored as float properties.
                for (var propertyIndex = 0; propertyIndex < material.shader.GetPropertyCount(); propertyIndex++)
                {
                    var propertyName = material.shader.GetPropertyName(propertyIndex);
                    var shaderPropertyType = material.shader.GetPropertyType(propertyIndex);
                    switch (shaderPropertyType)
                    {
                        case ShaderPropertyType.Color:
                        {
                            var color = material.GetColor(propertyName);
                            heoMaterial.AddColorProperty(propertyName,
                                new Numerics.Vector4(color.r, color.g, color.b, color.a));
                        }
                            break;
                        case ShaderPropertyType.Vector:
                        {
                            var vec = material.GetVector(propertyName);
                            heoMaterial.AddVectorProperty(
                                propertyName, 
                                new Numerics.Vector4(vec.x, vec.y, vec.z, vec.w)
                            );
                        }
                            break;
                        case ShaderPropertyType.Float:
                        {
                            heoMaterial.AddFloatProperty(propertyName, material.GetFloat(propertyName));
                        }
                            break;
                        case ShaderPropertyType.Range:
                        {
                            heoMaterial.AddFloatProperty(propertyName, material.GetFloat(propertyName));
                        }
                            break;
                        case ShaderPropertyType.Texture:
                        {
                            var texture = material.GetTexture(propertyName);
                            // This continue belongs to the property for loop, since a switch does
                            // not capture continue. A texture property with no assigned texture
                            // therefore records nothing, not even its scale and offset, and moves
                            // to the next property.
                            if (!texture)
                                continue;

                            var texScale = material.GetTextureScale(propertyName);
                            heoMaterial.AddTexScaleProperty(
                                propertyName, 
                                new Numerics.Vector2(
                                    texScale.x, 
                                    texScale.y
                                )
                            );
                            var texOffset = material.GetTextureOffset(propertyName);
                            heoMaterial.AddTexOffseProperty(
                                propertyName, 
                                new Numerics.Vector2(
                                    texOffset.x, 
                                    texOffset.y
                                )
                            );

                            // AssetDatabase is editor-only, which is why this class depends on
                            // UnityEditor. The path is recorded as given, without loading or
                            // copying the texture.
                            var texPath = AssetDatabase.GetAssetPath(texture);
                            // Only Clamp maps to the HEO clamp mode; every other Unity wrap mode
                            // is exported as repeat.
                            var wrapMode = texture.wrapMode == TextureWrapMode.Clamp
                                ? EHEOTextureWrapMode.HEO_TEXTURE_WRAP_MODE_CLAMP
                                : EHEOTextureWrapMode.HEO_TEXTURE_WRAP_MODE_REPEAT;
                            // A Texture2D gets a 2D CHEOTexture with no extra data, and a Cubemap
                            // gets a cube CHEOTexture with data built from it. Any other texture
                            // type records only its scale and offset above.
                            if(texture is Texture2D)
                            {
                                heoMaterial.AddTexture2D(
                                    propertyName,
                                    new CHEOTexture(
                                            EHEOTextureShape.HEO_TEXTURE_SHAPE_2D,
                                            texPath,
                                            wrapMode,
                                            null
                                    )
                                );
                            }
                            else if(texture is Cubemap) 
                            {
                                var texture_CubeMapData = new TextureModule.CTextureCubeMapData(texture as Cubemap);
                                heoMaterial.AddTextureCube(
                                    propertyName, 
                                    new CHEOTexture(
                                        EHEOTextureShape.HEO_TEXTURE_SHAPE_CUBE, 
                                        texPath,
                                        wrapMode,
                                        texture_CubeMapData
                                    )
                                );
                            }

                        }
                            break;
                        case ShaderPropertyType.Int:
                        {
                            heoMaterial.AddIntProperty(propertyName, material.GetInt(propertyName));
                        }
                            break;
                        default:
                            break;
                    }
                }

                // Each keyword listed on the material is stored together with IsKeywordEnabled's
                // answer for it.
                foreach (var keyword in material.shaderKeywords)
                {
                    heoMaterial.AddShaderKeyward(keyword, material.IsKeywordEnabled(keyword));
                }
                heoMaterialList[materialIndex] = heoMaterial;

                if (!dict.ContainsKey(matInstanceId))
                {
                    dict[matInstanceId] = new List<int>();
                }
                dict[matInstanceId].Add(materialIndex);
            }

            // Each custom shader component names its material through an "InstanceID" entry in its
            // InternalDataStorage. Every slot holding a material with that ID is flagged, and IDs
            // matching no material here are ignored. The bounds and null test keeps flagging to
            // valid, non-null entries.
            if (heoCustomShaders != null)
            {
                foreach (var heoCustomShader in heoCustomShaders)
                {
                    if (heoCustomShader != null)
                    {
                        int rootMatInstanceId = heoCustomShader.InternalDataStorage.Get<int>("InstanceID");
                        if (dict.TryGetValue(rootMatInstanceId, out var materialIndexList))
                        {
                            foreach (int index in materialIndexList)
                            {
                                if (index >= 0 && index < heoMaterialList.Length && heoMaterialList[index] != null)
                                {
                                    heoMaterialList[index].SetUseCustomShader(true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 最も近いReflectionProbeを取得したIHEOReflectionProbeComponentを返す.(shaderがreflection probesを使用しない場合と取得失敗した場合はnullを返す.
        /// </summary>
        /// <param name="renderer"></param>
        /// <param name="exportRootObject"></param>
        /// <param name="heoMaterialList"></param>
        /// <returns></returns>
        private static IHEOReflectionProbeComponent GetClosestHEOReflectionProbe(Renderer renderer, ref GameObject exportRootObject, CHEOMaterial[] heoMaterialList)
        {
            // A detection component on the renderer's GameObject can turn off probe lookup with
            // the NO_REFLECTION type. Any other type, or no component at all, continues to the
            // normal search.
            var reflectionProbeDetectTypeComp = renderer.GetComponent(typeof(IHEOReflectionProbeDetectTypeComponent)) as IHEOReflectionProbeDetectTypeComponent;
            if (reflectionProbeDetectTypeComp != null && reflectionProbeDetectTypeComp.m_ObjectType == EHEOReflectionProbeDetectType.HEO_REFLECTION_PROBE_DETECT_TYPE_NO_REFLECTION)
            {
                return null; // no reflection
            }
            // マテリアルのshaderが、reflection probesを使用するかチェック.
            var isReflectionUsingShader = false;
            
            // A probe is looked up only if at least one non-null material reports the standard or
            // VCC standard shader type. Renderers using only other shaders get null.
            foreach (var heoMat in heoMaterialList)
            {
                if (heoMat != null)
                {
                    EHEOShaderType shaderType = heoMat.GetShaderType();
                    if (shaderType == EHEOShaderType.HEO_SHADER_STANDARD || shaderType == EHEOShaderType.HEO_SHADER_VCC_STANDARD)
                    {
                        isReflectionUsingShader = true;
                        break;
                    }
                    
                }
            }

            if (!isReflectionUsingShader)
            {
                return null;
            }
            var equalRendererBlendInfos = new List<ReflectionProbeBlendInfo> ();

            // Unity fills the list with the probes affecting this renderer and their blend
            // weights. Negative weights are clamped to 0, and inactive probes are skipped. Because
            // the test is >=, a tie goes to the later entry, and an active probe with weight 0 can
            // still be chosen.
            renderer.GetClosestReflectionProbes(equalRendererBlendInfos);
            var  highestWeight = 0.0f;
            ReflectionProbe reflectionProbe = null;

            for (var i = 0; i < equalRendererBlendInfos.Count; i++)
            {
                var weight = Mathf.Max(equalRendererBlendInfos[i].weight, 0.0f);
                if ((weight >= highestWeight) && (equalRendererBlendInfos[i].probe.isActiveAndEnabled))
                {
                    highestWeight  = weight;
                    reflectionProbe = equalRendererBlendInfos[i].probe;
                }
            }

            if (reflectionProbe == null)
            {
                // 存在しなかった
                return null;
            }

            // Even the best-weighted probe is rejected unless its world bounds intersect the
            // renderer's bounds.
            if (!reflectionProbe.bounds.Intersects(renderer.bounds))
            {
                // bounds外
                return null;
            }

            // The chosen Unity probe is wrapped in HELReflectionProbe, and Initialize runs before
            // it is returned and stored by Provide.
            var comp = new HELReflectionProbe(reflectionProbe);
            comp.Initialize();
            return comp;
        }

        /// <summary>
        /// Walks from the target up through its parents, returning true if the root is the node
        /// itself or any ancestor. The loop stops before comparing a null node, so a null
        /// exportRootNode gives false.
        /// </summary>
        private static bool IsInExportRoot(Transform targetNode, Transform exportRootNode)
        {
            for (var nodeTr = targetNode; nodeTr != null; nodeTr = nodeTr.parent)
            {
                if (nodeTr == exportRootNode)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 指定のメッシュをDracoで圧縮してその結果を返す.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public async static Task<List<HELDracoPrimitive>> DracoEncodeMesh(Mesh mesh, HEODracoSettings settings)
        {
            // The assembly-qualified name resolves only when the Draco.Encode assembly is loaded.
            // Otherwise null is returned and CreateDracoVertexBuffer falls back to the
            // uncompressed buffer.
            var DracoEncoderType = System.Type.GetType("Draco.Encode.DracoEncoder, Draco.Encode");
            if (DracoEncoderType == null)
            {
                return null;
            }

            // その時のpackageのバージョンにより、引数が変化するので両対応.
            // 引数に渡す値の生成.
            var QuantizeSettings = GetDracoQuantizationSettings(settings);
            var SpeedSettings    = GetDracoSpeedSettings();

            // 呼び出すメソッド引数の型を決める.
            System.Type type_QuantizationSettings = null;
            System.Type type_SpeedSettings        = null;

            MethodInfo methodInfo = null;
            // With both settings objects built, this requires the public static EncodeMesh(Mesh,
            // QuantizationSettings, SpeedSettings) overload. Otherwise it takes the first public
            // static EncodeMesh of any signature and calls it with the mesh alone. Arguments are
            // added below under the same condition.
            if (QuantizeSettings != null && SpeedSettings != null)
            {
                type_QuantizationSettings = System.Type.GetType("Draco.Encode.QuantizationSettings, Draco.Encode");
                type_SpeedSettings        = System.Type.GetType("Draco.Encode.SpeedSettings, Draco.Encode");
                methodInfo = DracoEncoderType
                .GetMethods()
                .Where(x => x.Name == "EncodeMesh")
                .Where(x => x.IsStatic)
                .Where(x => x.IsPublic)
                .Where(x => x.GetParameters().Length == 3)
                .Where(x => x.GetParameters()[0].ParameterType == typeof(Mesh))
                .Where(x => x.GetParameters()[1].ParameterType == type_QuantizationSettings)
                .Where(x => x.GetParameters()[2].ParameterType == type_SpeedSettings)
                .FirstOrDefault();    
            }
            else
            {
                methodInfo = DracoEncoderType
                .GetMethods()
                .Where(x => x.Name == "EncodeMesh")
                .Where(x => x.IsStatic)
                .Where(x => x.IsPublic)
                .FirstOrDefault();
            }

            if (methodInfo == null)
            {
                return null;
            }

            var parameters = new List<object>();
            parameters.Add(mesh);
            if (QuantizeSettings != null && SpeedSettings != null)
            {

                parameters.Add(QuantizeSettings);
                parameters.Add(SpeedSettings);
            }
            // Invoke returns object, so the result is cast to the non-generic Task and awaited.
            // Result is read by reflection because the task's generic result type is not known at
            // compile time.
            var taskObj    = methodInfo.Invoke(null, parameters.ToArray());
            var task       = (Task) taskObj;
            if (task == null)
            {
                return null;
            }
            await task;

            var resultProperty = task.GetType().GetProperty("Result");
            if (resultProperty == null)
            {
                return null;
            }
            var resultObj = resultProperty.GetValue(taskObj);
            if (resultObj == null)
            {
                return null;
            }

            // Each element is expected to be an encoder result whose public fields indexCount,
            // vertexCount, data and vertexAttributes are read by name. The NativeArray is copied
            // into a managed byte array with ToArray, so the data no longer depends on the native
            // buffer.
            var list = resultObj as System.Collections.IEnumerable;
            var dracoPrimitiveList = new List<HELDracoPrimitive>();
            foreach (var listItem in list)
            {
                var  dracoPrimitive                = new HELDracoPrimitive();
                var  encodeResultTypeName          = "Draco.Encode.EncodeResult, Draco.Encode";
                dracoPrimitive.indexCount          = (uint)GetFieldIfExist(encodeResultTypeName, listItem, "indexCount");
                dracoPrimitive.vertexCount         = (uint)GetFieldIfExist(encodeResultTypeName, listItem, "vertexCount");
                
                dracoPrimitive.data              = ((NativeArray<byte>)GetFieldIfExist(encodeResultTypeName,listItem, "data")).ToArray();
                var vertexAttribs                  = (Dictionary<VertexAttribute, (uint attributeId, int componentCount)>)GetFieldIfExist(encodeResultTypeName,listItem, "vertexAttributes");
                dracoPrimitive.vertexAttributes    = CreateHELVertexAttributeList(vertexAttribs);
                dracoPrimitiveList.Add(dracoPrimitive);
            }           

            return dracoPrimitiveList;
        }

        private static object GetDracoQuantizationSettings(HEODracoSettings settings)
        {
            var qSettingsTypeName = "Draco.Encode.QuantizationSettings, Draco.Encode";
            var qSettingType      = System.Type.GetType(qSettingsTypeName);
            if (qSettingType == null)
            {
                return null;
            }
            // Only a four-int constructor is accepted. The HEODracoSettings quantization values
            // are passed in position, normal, texcoord, color order. A null return makes
            // DracoEncodeMesh use its mesh-only call.
            var constructor  = qSettingType.GetConstructor(new System.Type[]{typeof(int), typeof(int), typeof(int), typeof(int)});
            if (constructor == null)
            {
                return null;
            }

            // Unityのパッケージに同梱されているDracoの実装は、引数順やメンバ名がUnity公式とは異なるので、
            // 型名検索で雑にリフレクションしています。(since 1.9.0)
            return constructor.Invoke(new object[]{settings.PositionQuantization, settings.NormalQuantization, settings.TexCoordQuantization, settings.ColorQuantization});
        }

        private static object GetDracoSpeedSettings()
        {
            var sSettingsTypeName = "Draco.Encode.SpeedSettings, Draco.Encode";
            var sSettingType      = System.Type.GetType(sSettingsTypeName);
            if (sSettingType == null)
            {
                return null;
            }

            // Requires a constructor taking two ints, and passes the fixed values 0 and 4 in that
            // constructor's parameter order. A null return likewise switches DracoEncodeMesh to
            // the mesh-only call.
            var constructor = sSettingType.GetConstructor(new System.Type[]{typeof(int),typeof(int)});
            if (constructor == null)
            {
                return null;
            }
            

            // Unityのパッケージに同梱されているDracoの実装は、引数順やメンバ名がUnity公式とは異なるので、
            // 型名検索で雑にリフレクションしています。(since 1.9.0)
            return constructor.Invoke(new object[]{0, 4});
        }

        /// <summary>
        /// 指定のクラスのフィールドの値を返す.(取得できない場合はnullを返す.
        /// </summary>
        /// <param name="className"></param>
        /// <param name="classObj"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private static object GetFieldIfExist(string className, object classObj, string fieldName)
        {
            // The type is resolved from its name on every call, and only a public instance field
            // matches. A missing type or field gives null rather than an exception.
            System.Type classType = System.Type.GetType(className);
            if (classType == null)
            {
                return null;
            }
            var field = classType.GetField(fieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (field == null)
            {
                return null;
            }

            return field.GetValue(classObj);
        }

        /// <summary>
        /// Rebuilds the encoder's attribute map with HELVertexAttribute keys, carrying each
        /// attribute id and component count over unchanged.
        /// </summary>
        private static Dictionary<HELVertexAttribute, (uint attributeId, int componentCount)> CreateHELVertexAttributeList(Dictionary<VertexAttribute, (uint attributeId, int componentCount)> vertexAttributes)
        {
            var list = new Dictionary<HELVertexAttribute, (uint attributeId, int componentCount)>();
            foreach (var vertAttrib in vertexAttributes)
            {
                list.Add(CastToHELVertexAttribute(vertAttrib.Key), vertAttrib.Value);
            }
            return list;
        }

        /// <summary>
        /// The fourteen listed Unity attributes map one to one by name. Any other VertexAttribute
        /// value falls through to Position.
        /// </summary>
        private static HELVertexAttribute CastToHELVertexAttribute(VertexAttribute attrib)
        {
            switch (attrib)
            {
                case VertexAttribute.Position:
                return HELVertexAttribute.Position;
                case VertexAttribute.Normal:
                return HELVertexAttribute.Normal;
                case VertexAttribute.Tangent:
                return HELVertexAttribute.Tangent;
                case VertexAttribute.Color:
                return HELVertexAttribute.Color;
                case VertexAttribute.TexCoord0:
                return HELVertexAttribute.TexCoord0;
                case VertexAttribute.TexCoord1:
                return HELVertexAttribute.TexCoord1;
                case VertexAttribute.TexCoord2:
                return HELVertexAttribute.TexCoord2;
                case VertexAttribute.TexCoord3:
                return HELVertexAttribute.TexCoord3;
                case VertexAttribute.TexCoord4:
                return HELVertexAttribute.TexCoord4;
                case VertexAttribute.TexCoord5:
                return HELVertexAttribute.TexCoord5;
                case VertexAttribute.TexCoord6:
                return HELVertexAttribute.TexCoord6;
                case VertexAttribute.TexCoord7:
                return HELVertexAttribute.TexCoord7;
                case VertexAttribute.BlendIndices:
                return HELVertexAttribute.BlendIndices;
                case VertexAttribute.BlendWeight:
                return HELVertexAttribute.BlendWeight;
                default:
                break;
            }
            return HELVertexAttribute.Position;
        }
    }
}
