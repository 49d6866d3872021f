/*
 * Provide accepts a rotate animation component and returns true without reading it.
 */
using HEOExporter.HEOComponent;

using UnityEngine;

namespace HELMediator.ProvideModule
{
    public class HELRotateAnimationProvider
    {
    	public static bool Provide( IHEORotateAnimationComponent heoRotateAnimation )
		{
	        return true;
		}
	}
}
