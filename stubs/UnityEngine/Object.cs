// Stand-in for the Unity engine (UnityEngine.dll): the scene, GameObjects, components and transforms,
// in plain form, so that HELMediator runs outside Unity. It is not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceID;
        private int m_InstanceID = ++s_NextInstanceID;
        internal bool m_Destroyed;

        public virtual string name { get; set; } = "";

        public int GetInstanceID() => m_InstanceID;

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.m_Destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => (a || b) ? ReferenceEquals(a, b) : true;

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => m_InstanceID;

        /// <summary>
        /// Cloning a component copies only that component, still pointing at the original's
        /// GameObject and missing from its component list; Unity copies the whole GameObject and
        /// returns the matching component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = original.Clone();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        /// <summary>
        /// A component is only marked destroyed and stays in its GameObject's list, so GetComponent
        /// may still return it, comparing equal to null; Unity removes it.
        /// </summary>
        public static void DestroyImmediate(Object obj) => obj.Destroy();

        public static Object[] FindObjectsOfType(Type type)
        {
            // Only components on active objects in the scene are found, so a type such as Mesh or
            // Material gives an empty array, unlike Unity, which finds loaded objects of any kind.
            var found = GameObject.s_Roots.ToArray().SelectMany(root => root.GetComponentsInChildren(type)).ToArray();
            var result = Array.CreateInstance(type, found.Length);
            Array.Copy(found, result, found.Length);
            return (Object[])result;
        }

        internal virtual Object Clone()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_NextInstanceID;
            return copy;
        }

        internal virtual void Destroy() => m_Destroyed = true;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        private List<Component> m_Components = new List<Component>();
        private bool m_Active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            s_Roots.Add(this);
        }

        public Transform transform => (Transform)m_Components[0];

        public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => m_Active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { m_GameObject = this };
            m_Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);

        public Component[] GetComponents(Type type) => m_Components.Where(type.IsInstanceOfType).ToArray();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren(typeof(T)).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type)
        {
            if (!activeInHierarchy)
                return new Component[0];
            var children = transform.m_Children.SelectMany(child => child.gameObject.GetComponentsInChildren(type));
            return GetComponents(type).Concat(children).ToArray();
        }

        // A copy of the whole hierarchy at the scene's root; references inside it point at the copies.
        internal override Object Clone()
        {
            var map = new Dictionary<Object, Object>();
            CloneInto(map);
            foreach (var copy in map.Values)
                Remap(copy, map);
            var root = (GameObject)map[this];
            root.transform.m_Parent = null;
            root.transform.localPosition = transform.position;
            root.transform.localRotation = transform.rotation;
            s_Roots.Add(root);
            return root;
        }

        private void CloneInto(Dictionary<Object, Object> map)
        {
            map[this] = base.Clone();
            foreach (var component in m_Components)
                map[component] = component.Clone();
            foreach (var child in transform.m_Children)
                child.gameObject.CloneInto(map);
        }

        private static void Remap(Object copy, Dictionary<Object, Object> map)
        {
            for (var type = copy.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, Remapped(field.GetValue(copy), map));
        }

        private static object Remapped(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object obj:
                    return map.TryGetValue(obj, out var copy) ? copy : obj;
                case Object[] array:
                    var newArray = (Object[])array.Clone();
                    for (int i = 0; i < newArray.Length; i++)
                        newArray[i] = (Object)Remapped(newArray[i], map);
                    return newArray;
                case IList list when list.GetType().IsGenericType && typeof(Object).IsAssignableFrom(list.GetType().GetGenericArguments()[0]):
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                        newList.Add(Remapped(item, map));
                    return newList;
                default:
                    return value;
            }
        }

        internal override void Destroy()
        {
            if (transform.m_Parent != null)
                transform.m_Parent.m_Children.Remove(transform);
            else
                s_Roots.Remove(this);
            MarkDestroyed();
        }

        private void MarkDestroyed()
        {
            m_Destroyed = true;
            foreach (var component in m_Components)
                component.m_Destroyed = true;
            foreach (var child in transform.m_Children)
                child.gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.transform;

        public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // A script's copy keeps its public fields, as Unity serializes them; the rest start anew.
        internal override Object Clone()
        {
            // Private fields marked [SerializeField] are not carried over, unlike Unity, and
            // arrays and lists whose elements are not UnityEngine objects stay shared with the
            // original instead of being copied.
            var copy = (MonoBehaviour)Activator.CreateInstance(GetType());
            foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                field.SetValue(copy, field.GetValue(this));
            copy.m_GameObject = m_GameObject;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => m_Parent;
            set
            {
                if (m_Parent != null)
                    m_Parent.m_Children.Remove(this);
                else
                    GameObject.s_Roots.Remove(gameObject);
                // localPosition and localRotation are kept, so the world pose changes with the new
                // parent; Unity's parent setter keeps the world position instead.
                m_Parent = value;
                if (value != null)
                    value.m_Children.Add(this);
                else
                    GameObject.s_Roots.Add(gameObject);
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        public Matrix4x4 localToWorldMatrix
            => (m_Parent != null ? m_Parent.localToWorldMatrix : Matrix4x4.identity) * Matrix4x4.TRS(localPosition, localRotation, localScale);

        public Vector3 position
        {
            get
            {
                var m = localToWorldMatrix;
                return new Vector3(m.m03, m.m13, m.m23);
            }
            set => localPosition = m_Parent != null ? m_Parent.localToWorldMatrix.inverse.MultiplyPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * localRotation : localRotation;
            set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }
    }
}
