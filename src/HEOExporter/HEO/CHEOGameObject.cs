/*
 * A node of the exported tree. Its transform, active flag and name are fixed at construction,
 * while its component and child lists grow through the Add methods. CHEOExporter walks these lists
 * to initialize components, and the sample program walks them to print the tree.
 */
using System.Collections.Generic;
using HEOExporter.Common;
using HEOExporter.HEOComponent;

namespace HEOExporter.HEO
{
    /// <summary>
    /// A node of the exported tree; children and components are kept in the order added.
    /// </summary>
    public class CHEOGameObject
    {
        /// <summary>
        /// Public and writable, and never assigned in this class, so it stays 0 until other code
        /// sets it.
        /// </summary>
        public int m_Index;

        private readonly HELTransform m_Transform;
        private readonly bool m_Active;
        private readonly string m_Name;
        private readonly List<IHEOComponent> m_HEOComponentList = new List<IHEOComponent>();
        private readonly List<CHEOGameObject> m_ChildObjectList = new List<CHEOGameObject>();

        public CHEOGameObject(HELTransform transform, bool active, string name)
        {
            m_Transform = transform;
            m_Active = active;
            m_Name = name;
        }

        public HELTransform GetTransform() => m_Transform;

        public bool IsActive() => m_Active;

        public string GetName() => m_Name;

        public void AddHEOComponent(IHEOComponent heoComponent) => m_HEOComponentList.Add(heoComponent);

        /// <summary>
        /// Returns the live list, not a copy. CHEOExporter iterates it with foreach, so adding a
        /// component or child to a node while that node is being walked makes the enumeration
        /// throw.
        /// </summary>
        public List<IHEOComponent> GetHEOComponentList() => m_HEOComponentList;

        public void AddChildObject(CHEOGameObject heoGameObject) => m_ChildObjectList.Add(heoGameObject);

        public List<CHEOGameObject> GetChildObjectList() => m_ChildObjectList;
    }

    /// <summary>
    /// The exporter's flat list of nodes.
    /// </summary>
    public class CHEONodeList : List<CHEOGameObject>
    {
    }
}
