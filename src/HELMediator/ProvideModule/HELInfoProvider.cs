/*
 * Defines a serializable pair mapping a source blend shape name to a destination name. It also
 * defines a provider that accepts a table of these pairs and returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace HELMediator.ProvideModule
{
    [System.Serializable]
    public class BlendShapeTransName
    {
        public string SrcName;
        public string DestName;
    };

    public class HELInfoProvider
    {
        public static bool Provide(IHEOInfoComponent heoInfo, List<BlendShapeTransName> BlendShapeTransNameTable)
        {
            return true;
        }
    }
}
