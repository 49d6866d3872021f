/*
 * Reports whether PNG data contains any pixel that is not fully opaque. It decodes the bytes into
 * a temporary texture, which is destroyed on every return path. LoadImage resizes the texture to
 * the image, so Width and Height set only the initial size.
 */
using UnityEngine;

namespace HELMediator.ImageModule
{
    public class HELImage
    {
        public static bool IsExistAlphaPixelPNG( byte[] FileImage , int Width , int Height )
        {
            var DstTexture = new Texture2D( Width , Height );
	        if ( !ImageConversion.LoadImage(DstTexture, FileImage) )
	        {
	        	Object.DestroyImmediate( DstTexture );
	        	// A failed decode or missing pixel data is reported as having alpha.
	        	return true;
	        }
		    
		    var Pixels32 = DstTexture.GetPixels32();
	        if ( Pixels32 == null )
	        {
	        	Object.DestroyImmediate( DstTexture );
	        	return true;
	        }
		    
	        foreach( var p in Pixels32 )
	        {
	            // Returns true at the first pixel with alpha below 255, so false means every pixel
	            // is opaque.
	            if ( p.a != 255 )
	            {
	                Object.DestroyImmediate( DstTexture );
	                return true;
	            }
	        }
		
			Object.DestroyImmediate( DstTexture );
			return false;
		}
	}
}
