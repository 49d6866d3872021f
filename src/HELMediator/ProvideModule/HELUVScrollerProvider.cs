/*
 * Provide ignores both the component and the UV list and always returns true.
 */
using System.Collections.Generic;

using HEOExporter.HEOComponent;
using UnityEngine;

namespace HELMediator.ProvideModule
{
    public class HELUVScrollerProvider
    {
		public static bool Provide( IHEOUVScrollerComponent heoUVScroller , List<Vector2> StepUVList )
		{
	        return true;
		}
	}
}
