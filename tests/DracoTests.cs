/*
 * These tests compress a skinned triangle through the renderer's CreateVertexBuffer, using the
 * node's own Draco settings with 1-bit positions. In the first test, bone indices are mapped
 * through the given bone table, positions are quantized and each submesh's indices end the data.
 * The uncompressed buffer, the mesh and the collider's buffer keep the raw bone indices. In the
 * second test, a humanoid with an empty bone table, or with fewer weights than vertices, has every
 * vertex bound wholly to the node index passed in (9).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using HEOExporter.Common;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using UnityEngine;
using Xunit;

namespace HELMediator.Tests
{
    public class DracoTests : SceneTest
    {
        // A skinned triangle on bones 0 and 1 under a node whose own settings compress with 1 bit positions.
        private async Task<(IHEORendererComponent renderer, CHEOGameObject heoNode, Mesh mesh)> Compressed()
        {
            var root = Node("Root");
            var node = Node("Node", root);
            var draco = node.AddComponent<HEODraco>();
            draco.Enabled = true;
            draco.PositionQuantization = 1;
            // Two submeshes, (0,1,2) and (2,1,0), give two Draco primitives; the first test reads
            // the second one.
            var mesh = NewMesh(new[] { new Vector3(0, 0, 0), new Vector3(0.4f, 1, 0), new Vector3(1, 0, 0) }, new[] { 0, 1, 2 }, new[] { 2, 1, 0 });
            // Vertex 0 gets bones (0,1) and vertices 1 and 2 get (1,0); only weight0 is set, to 1.
            mesh.boneWeights = new[] { 0, 1, 1 }.Select(bone => new BoneWeight { boneIndex0 = bone, boneIndex1 = 1 - bone, weight0 = 1 }).ToArray();
            Skin(node, mesh, Node("Bone0", root), Node("Bone1", root));
            node.AddComponent<MeshCollider>().sharedMesh = mesh;
            var heoNode = (await Export(root)).GetChildObjectList()[0];
            return (heoNode.GetHEOComponentList().OfType<IHEORendererComponent>().Single(), heoNode, mesh);
        }

        /// <summary>
        /// Takes the Draco settings that the export stored on the renderer; 9 is the node index
        /// that the humanoid fallback is expected to use.
        /// </summary>
        private static Task<HELVertexBuffer> Encode(IHEORendererComponent renderer, List<int> boneTable, bool isHuman)
            => renderer.CreateVertexBuffer(renderer.InternalDataStorage.Get<HEODracoSettings>("HEODracoSettings"), boneTable, isHuman, new CHEONodeList(), 9, null);

        // The attribute's values, read back from the data.
        private static T[] Read<T>(HELDracoPrimitive primitive, HELVertexAttribute attribute) where T : struct
        {
            var (id, componentCount) = primitive.vertexAttributes[attribute];
            // The data holds each attribute's raw 4-byte values in attributeId order. For
            // BlendIndices (id 2) after Position (3 components) and BlendWeight (4 components) on
            // 3 vertices, the offset is (3+4)*4*3 = 84 bytes and the length is 4*4*3 = 48 bytes.
            var offset = primitive.vertexAttributes.Values.Where(a => a.attributeId < id).Sum(a => a.componentCount * 4 * (int)primitive.vertexCount);
            return MemoryMarshal.Cast<byte, T>(primitive.data.AsSpan(offset, componentCount * 4 * (int)primitive.vertexCount)).ToArray();
        }

        [Fact]
        public async Task CompressesWithTheBonesMappedThroughTheBoneTable()
        {
            var (renderer, heoNode, mesh) = await Compressed();

            var buffer = await Encode(renderer, new List<int> { 5, 7 }, false);

            Assert.True(buffer.useDracoComp);
            Assert.Equal(2, buffer.DracoPrimitiveList.Count);
            var primitive = buffer.DracoPrimitiveList[1];
            Assert.Equal((3u, 3u), (primitive.indexCount, primitive.vertexCount));
            Assert.Equal(new[] { HELVertexAttribute.Position, HELVertexAttribute.BlendWeight, HELVertexAttribute.BlendIndices }, primitive.vertexAttributes.Keys);
            // With table {5,7}, vertex 0's (0,1,0,0) maps to (5,7,5,5) and the others' (1,0,0,0)
            // to (7,5,5,5); unused slots hold 0 and map to 5 too.
            Assert.Equal(new[] { 5, 7, 5, 5, 7, 5, 5, 5, 7, 5, 5, 5 }, Read<int>(primitive, HELVertexAttribute.BlendIndices));
            // With 1 bit, x spans 0..1 with a step of 1, so 0.4 rounds to 0; y already lies on 0
            // and 1; z is all 0, so its step is 0 and it is left alone.
            Assert.Equal(new[] { 0f, 0, 0, 0, 1, 0, 1, 0, 0 }, Read<float>(primitive, HELVertexAttribute.Position));
            // The last 12 bytes are the second submesh's three uint indices.
            Assert.Equal(new uint[] { 2, 1, 0 }, MemoryMarshal.Cast<byte, uint>(primitive.data.AsSpan(primitive.data.Length - 12)).ToArray());
            // The uncompressed buffer keeps the raw position and bone indices, and the mesh's own
            // weights are unchanged.
            Assert.Equal(0.4f, buffer.OriginVertexBuffer.Vertices[1].X);
            Assert.Equal(new[] { 0f, 1, 1 }, buffer.OriginVertexBuffer.BoneWeights.Select(w => w.Indices.X));
            Assert.Equal(new[] { 0, 1, 1 }, mesh.boneWeights.Select(w => w.boneIndex0));
            var colliderBuffer = Storage<IHEOColliderComponent>(heoNode).Get<CHEOMeshCollider>("HEOMeshCollider").VertexBuffer;
            // The collider's buffer keeps the unmapped indices: the first two vertices give
            // (0,1,0,0) and (1,0,0,0).
            Assert.Equal(new[] { 0, 1, 0, 0, 1, 0, 0, 0 }, Read<int>(colliderBuffer.DracoPrimitiveList[0], HELVertexAttribute.BlendIndices).Take(8));
        }

        [Fact]
        public async Task BindsAHumanoidWithoutUsableWeightsToItsOwnNode()
        {
            var (renderer, _, mesh) = await Compressed();

            var emptyTable = await Encode(renderer, new List<int>(), true);
            // Two weights for three vertices; the second encode is expected to read the changed
            // mesh and count this as too few weights.
            mesh.boneWeights = mesh.boneWeights.Take(2).ToArray();
            var fewWeights = await Encode(renderer, new List<int> { 5, 7 }, true);

            foreach (var buffer in new[] { emptyTable, fewWeights })
            {
                var primitive = buffer.DracoPrimitiveList[0];
                // Every bone index is expected to be the node index 9 and every weight component
                // to be 1.
                Assert.All(Read<int>(primitive, HELVertexAttribute.BlendIndices), index => Assert.Equal(9, index));
                Assert.All(Read<float>(primitive, HELVertexAttribute.BlendWeight), weight => Assert.Equal(1, weight));
            }
        }
    }
}
