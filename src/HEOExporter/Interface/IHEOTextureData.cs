/*
 * One method that returns a list of byte arrays.
 */
using System.Collections.Generic;

namespace HEOExporter.Interface
{
    public interface IHEOTextureData
    {
        List<byte[]> ReadBinaryList();
    }
}
