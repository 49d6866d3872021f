/*
 * Turns a Unity object tree into an HEO node tree in two passes. HELRootHEOGameObject.Create
 * builds the nodes, then Initialize walks them depth-first, parent before children, calling each
 * component's Initialize. A component that throws stops the walk, and the exception reaches
 * Export's caller.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using HEOExporter.HEO;
using HELMediator.HELComponentModule;

namespace HEOExporter
{
    public class CHEOExporter
    {
        public static event Action OnExported;

        /// <summary>
        /// Builds the HEO node tree under exportRoot, initializes every component and returns the root.
        /// </summary>
        public async static Task<CHEOGameObject> Export(GameObject exportRoot, HEODracoSettings globalDracoSettings, HEOExportSettings settings = null)
        {
            try
            {
                CHEOGameObject heoRootObject = await HELRootHEOGameObject.Create(exportRoot, globalDracoSettings, settings);
                Initialize(heoRootObject);
                return heoRootObject;
            }
            finally
            {
                // OnExported fires whether the export succeeded or threw. The event is cleared
                // before it is invoked, so handlers run once per export, and a handler that
                // subscribes again is kept for the next export instead of being wiped.
                var onExported = OnExported;
                OnExported = null;
                onExported?.Invoke();
            }
        }

        // Parents before children, components in the order added.
        private static void Initialize(CHEOGameObject heoGameObject)
        {
            foreach (var heoComponent in heoGameObject.GetHEOComponentList())
                heoComponent.Initialize();
            foreach (var child in heoGameObject.GetChildObjectList())
                Initialize(child);
        }
    }
}
