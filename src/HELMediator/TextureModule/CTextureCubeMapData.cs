/*
 * Turns a Cubemap into one PNG per face in CubemapFace enum order, as the texture data interface
 * requires. A face whose pixels come back empty is skipped, so the list can hold fewer than six
 * entries, and positions then no longer match face order.
 */
using System.Collections.Generic;
using UnityEngine;
using HEOExporter.Interface;

namespace HELMediator.TextureModule
{
    internal class CTextureCubeMapData : IHEOTextureData
    {
        public CTextureCubeMapData(Cubemap cubeTexture)
        {
            m_CubeTexture = cubeTexture;
        }

        public List<byte[]> ReadBinaryList()
        {
            List<byte[]> fileBinary = new List<byte[]>();

            int textureSize = m_CubeTexture.width;
            for (int i = 0; 6 > i; ++i)
            {
                Color[] colors = m_CubeTexture.GetPixels((CubemapFace)i);
                if (colors == null || colors.Length == 0)
                {
                    Debug.Log("colors empty");
                    continue;
                }

                var readableColor = new Color[colors.Length];
                // Flips each face vertically: source row y goes to row size - 1 - y. With size 4,
                // row 0 lands in row 3. The faces are treated as square, with the cubemap's width
                // as their side.
                for (int y = 0; textureSize > y; ++y)
                    for (int x = 0; textureSize > x; ++x)
                        readableColor[(textureSize - y - 1) * textureSize + x] = colors[y * textureSize + x];

                var  tex2d = new Texture2D(textureSize, textureSize);
                tex2d.SetPixels(readableColor);
                tex2d.Apply();

                fileBinary.Add(tex2d.EncodeToPNG());
            }
            return fileBinary;
        }

        private Cubemap m_CubeTexture;
    }
}
