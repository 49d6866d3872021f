// Stand-in for Unity's Draco encoder package (Draco.Encode). No real compression: each submesh's data holds the
// mesh's vertex attributes (positions, normals, uv, bone weights, bone indices, those it has) and then the submesh's
// indices, as raw little-endian values in attributeId order. Positions, normals and uv are snapped to the grid that
// their quantization bits give over each component's range, as Draco quantizes them (0 bits: kept as they are).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace Draco.Encode
{
    public struct QuantizationSettings
    {
        public int positionQuantization, normalQuantization, texCoordQuantization, colorQuantization;

        public QuantizationSettings(int position, int normal, int texCoord, int color)
        {
            positionQuantization = position;
            normalQuantization = normal;
            texCoordQuantization = texCoord;
            colorQuantization = color;
        }
    }

    public struct SpeedSettings
    {
        public int encodingSpeed, decodingSpeed;

        public SpeedSettings(int encodingSpeed, int decodingSpeed)
        {
            this.encodingSpeed = encodingSpeed;
            this.decodingSpeed = decodingSpeed;
        }
    }

    public class EncodeResult
    {
        public uint indexCount;
        public uint vertexCount;
        public NativeArray<byte> data;
        public Dictionary<VertexAttribute, (uint attributeId, int componentCount)> vertexAttributes;
    }

    public static class DracoEncoder
    {
        /// <summary>
        /// The speed argument and colorQuantization are ignored here, and vertex colors are never
        /// encoded. Draco for Unity passes the speed settings and the color quantization to its
        /// native encoder.
        /// </summary>
        public static Task<EncodeResult[]> EncodeMesh(Mesh mesh, QuantizationSettings quantization, SpeedSettings speed)
        {
            var vertexCount = mesh.vertexCount;
            var attributes = new List<(VertexAttribute attribute, int componentCount, byte[] bytes)>();
            void Add(VertexAttribute attribute, int componentCount, Array values)
            {
                var bytes = new byte[Buffer.ByteLength(values)];
                Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
                attributes.Add((attribute, componentCount, bytes));
            }

            Add(VertexAttribute.Position, 3, Quantize(mesh.vertices.SelectMany(v => new[] { v.x, v.y, v.z }), 3, quantization.positionQuantization));
            if (mesh.normals.Length == vertexCount)
                Add(VertexAttribute.Normal, 3, Quantize(mesh.normals.SelectMany(n => new[] { n.x, n.y, n.z }), 3, quantization.normalQuantization));
            if (mesh.uv.Length == vertexCount)
                Add(VertexAttribute.TexCoord0, 2, Quantize(mesh.uv.SelectMany(uv => new[] { uv.x, uv.y }), 2, quantization.texCoordQuantization));
            var weights = mesh.boneWeights;
            if (weights.Length == vertexCount)
            {
                Add(VertexAttribute.BlendWeight, 4, weights.SelectMany(w => new[] { w.weight0, w.weight1, w.weight2, w.weight3 }).ToArray());
                Add(VertexAttribute.BlendIndices, 4, weights.SelectMany(w => new[] { w.boneIndex0, w.boneIndex1, w.boneIndex2, w.boneIndex3 }).ToArray());
            }

            var results = Enumerable.Range(0, mesh.subMeshCount).Select(submesh =>
            {
                var indices = mesh.GetIndices(submesh);
                var data = attributes.SelectMany(a => a.bytes).Concat(indices.SelectMany(index => BitConverter.GetBytes((uint)index)));
                return new EncodeResult
                {
                    indexCount = (uint)indices.Length,
                    vertexCount = (uint)vertexCount,
                    data = new NativeArray<byte>(data.ToArray()),
                    vertexAttributes = attributes.Select((a, id) => (a.attribute, id, a.componentCount)).ToDictionary(a => a.attribute, a => ((uint)a.id, a.componentCount)),
                };
            });
            return Task.FromResult(results.ToArray());
        }

        private static float[] Quantize(IEnumerable<float> values, int componentCount, int bits)
        {
            var result = values.ToArray();
            if (bits <= 0)
                return result;
            for (int component = 0; component < componentCount; component++)
            {
                var column = Enumerable.Range(0, result.Length / componentCount).Select(i => i * componentCount + component).ToArray();
                var columnValues = column.Select(i => result[i]).DefaultIfEmpty().ToArray();
                float min = columnValues.Min(), max = columnValues.Max();
                var step = (max - min) / ((1 << bits) - 1);
                if (step > 0)
                    foreach (var i in column)
                        result[i] = min + MathF.Round((result[i] - min) / step) * step;
            }
            return result;
        }
    }
}
