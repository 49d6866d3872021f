/*
 * A Unity component whose Initialize gives HELInfoProvider itself and its blend-shape name table,
 * throwing when the provider returns false; the table starts as an empty list, not null.
 */
using System.Collections.Generic;
using UnityEngine;
using HEOExporter.HEO;
using HELMediator.ProvideModule;

namespace HEOExporter.HEOComponent
{
    public class HEOInfo : MonoBehaviour, IHEOInfoComponent
    {
        public List<BlendShapeTransName> BlendShapeTransNameTable = new List<BlendShapeTransName>();

        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELInfoProvider.Provide(this, BlendShapeTransNameTable))
            {
                throw new System.Exception("[Error] HEOInfo - Failed to initialize.");
            }
        }
    }
}
