/*
 * A Unity component holding per-object Draco settings, the same five values as HEODracoSettings;
 * Initialize hands itself to HELDracoProvider, and a false result throws.
 */
using UnityEngine;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    public class HEODraco : MonoBehaviour, IHEODracoComponent
    {
        public bool Enabled;
        public int PositionQuantization;
        public int NormalQuantization;
        public int TexCoordQuantization;
        public int ColorQuantization;

        /// <summary>
        /// A field cannot implement an interface property and the names clash, so these explicit
        /// members forward to the public fields; readers through IHEODracoComponent see the current
        /// field values.
        /// </summary>
        bool IHEODracoComponent.Enabled => Enabled;
        int IHEODracoComponent.PositionQuantization => PositionQuantization;
        int IHEODracoComponent.NormalQuantization => NormalQuantization;
        int IHEODracoComponent.TexCoordQuantization => TexCoordQuantization;
        int IHEODracoComponent.ColorQuantization => ColorQuantization;

        public CHEOInternalDataStorage InternalDataStorage { get; set; } = new CHEOInternalDataStorage();

        public void Initialize()
        {
            if (!HELMediator.ProvideModule.HELDracoProvider.Provide(this))
            {
                throw new System.Exception("[Error] HEODraco - Failed to initialize.");
            }
        }
    }
}
