/*
 * Declares an internal type with only an empty constructor and no data.
 */
using UnityEngine;

namespace HELMediator.TextureModule
{
    internal class CTexture2DData
    {
        public CTexture2DData(){}
    }
}
