/*
 * A Unity component whose Initialize passes itself and its list of UV steps, as UnityEngine
 * Vector2 values, to HELUVScrollerProvider, throwing if that returns false; the list starts empty,
 * not null.
 */
using System.Collections.Generic;
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEOUVScroller : MonoBehaviour, IHEOUVScrollerComponent
    {
        public List<Vector2> StepUVList = new List<Vector2>();

        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELUVScrollerProvider.Provide(this, StepUVList))
            {
                throw new System.Exception("[Error] HEOUVScroller - Failed to initialize.");
            }
        }
    }
}
