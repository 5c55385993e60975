// Stand-in for Unity's Object.Instantiate machinery: copies a hierarchy field by field as Unity's serializer does.
#pragma warning disable SYSLIB0050 // Type/field serialization flags: exactly the [Serializable]/[NonSerialized] Unity reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                // A plain asset (Sprite, AudioClip, ...): a new instance with the same values.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }

            List<Component> sources = new List<Component>(), created = new List<Component>();
            GameObject root = CreateTree(source, map, sources, created);
            for (int i = 0; i < created.Count; i++) CopyFields(sources[i], created[i], map);
            root.m_Name = source.m_Name + "(Clone)";

            // The copy is a root: at the given place, else where the original is in the world.
            Transform t = root.m_Transform;
            t.m_LocalPosition = position ?? source.m_Transform.position;
            t.m_LocalRotation = rotation ?? source.m_Transform.rotation;

            EngineHost.WakeNew(created);
            return map[original];
        }

        // New objects and component instances (field initializers run), hierarchy in the same order.
        static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map, List<Component> sources, List<Component> created)
        {
            GameObject copy = new GameObject(source.m_Transform.GetType(), source.m_Name);
            copy.layer = source.layer;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = copy;
            map[source.m_Transform] = copy.m_Transform;
            sources.Add(source.m_Transform);
            created.Add(copy.m_Transform);
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = copy.Attach(c.GetType());
                map[c] = cc;
                sources.Add(c);
                created.Add(cc);
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject cg = CreateTree(child.m_GameObject, map, sources, created);
                cg.m_Transform.m_Parent = copy.m_Transform;
                copy.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return copy;
        }

        // Fields Unity serializes: public or [SerializeField], not [NonSerialized], including inherited private ones.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && IsSerializable(f.FieldType))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t == typeof(object) || t.IsInterface) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return !t.IsAbstract && !t.IsGenericType && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            // A null field stays null here, while Unity's serializer gives a null field of a
            // [Serializable] class a new default instance in the copy.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array array)
            {
                Type elem = type.GetElementType();
                Array copy = Array.CreateInstance(elem, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), elem, map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                Type elem = type.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, elem, map));
                return copy;
            }
            if (type.Namespace == "UnityEngine" && type.IsValueType) return value;
            // A [Serializable] class or struct: a new instance, field by field.
            Type actual = value.GetType();
            object result = actual.IsValueType || actual.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(actual, true)
                : RuntimeHelpers.GetUninitializedObject(actual);
            CopyFields(value, result, map);
            return result;
        }
    }
}
