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
	        	return true;
	        }
		    
		    var Pixels32 = DstTexture.GetPixels32();
	        if ( Pixels32 == null )
	        {
	        	return true;
	        }
		    
	        foreach( var p in Pixels32 )
	        {
	            if ( p.a != 255 )
	            {
	                return true;
	            }
	        }
		
			return false;
		}
	}
}
