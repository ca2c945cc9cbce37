// Blank art for a scene: the serialized fields of engine types that a builder left unassigned get placeholder objects,
// as a scene whose art is blank would hold them (children named after the field; assets as blank instances).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Evolution.Host
{
    public static class Placeholders
    {
        private static readonly Type[] AssetTypes =
            { typeof(Mesh), typeof(Material), typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(Shader), typeof(AudioClip) };

        // Fills every null serialized field of an engine type on each component of the object and its children.
        public static void FillTree(GameObject root)
        {
            var filled = new HashSet<MonoBehaviour>();
            MonoBehaviour[] next;
            while ((next = root.GetComponentsInChildren<MonoBehaviour>(true).Where(filled.Add).ToArray()).Length > 0)
                foreach (MonoBehaviour component in next)
                    Fill(component);
        }

        public static void Fill(Component component)
        {
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        continue;
                    object value = f.GetValue(component);
                    if (value is UnityEngine.Object o && o != null) continue;
                    if (value != null && !(value is UnityEngine.Object)) { FillList(component, f, value); continue; }
                    object made = value == null ? Serialized(f.FieldType) ?? Make(component, f.FieldType, f.Name) : Make(component, f.FieldType, f.Name);
                    if (made != null) f.SetValue(component, made);
                }
            }
        }

        // Lists and arrays keep their length; their empty slots of engine types get placeholders.
        private static void FillList(Component component, FieldInfo f, object value)
        {
            if (value is AnimationCurve curve && curve.length == 0)
            {
                f.SetValue(component, AnimationCurve.Linear(0, 0, 1, 1));
                return;
            }
            if (!(value is IList list)) return;
            Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null;
            if (element == null) return;
            for (int i = 0; i < list.Count; i++)
                if (list[i] == null || (list[i] is UnityEngine.Object o && o == null))
                {
                    object made = Make(component, element, f.Name + i);
                    if (made != null) list[i] = made;
                }
        }

        // What Unity's serializer gives a field that a scene leaves empty: an empty list or array, a new serializable object.
        private static object Serialized(Type type)
        {
            if (type == typeof(AnimationCurve)) return AnimationCurve.Linear(0, 0, 1, 1);
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
                && type.GetConstructor(Type.EmptyTypes) != null && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type))
                return Activator.CreateInstance(type);
            return null;
        }

        // A blank asset (sprite, material, mesh, texture ...) named after what it stands for.
        public static T Asset<T>(string name) where T : UnityEngine.Object
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return asset;
        }

        private static object Make(Component owner, Type type, string name)
        {
            if (type == typeof(AnimationCurve)) return AnimationCurve.Linear(0, 0, 1, 1);
            if (AssetTypes.Contains(type) || IsEngineAsset(type)) return typeof(Placeholders).GetMethod(nameof(Asset)).MakeGenericMethod(type).Invoke(null, new object[] { name });
            if (!IsEngineType(type)) return null;
            bool rect = owner.transform is RectTransform || ArtTypes.Contains(type) || type == typeof(RectTransform) || typeof(UnityEngine.UI.Graphic).IsAssignableFrom(type)
                        || type.Namespace == "TMPro" && type != typeof(TMPro.TextMeshPro);
            var go = new GameObject(name, rect ? new[] { typeof(RectTransform) } : new Type[0]);
            go.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return go;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            if (type.IsAbstract) type = type == typeof(Renderer) ? typeof(MeshRenderer) : type == typeof(Collider) ? typeof(BoxCollider) : null;
            if (type == null) return null;
            if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type)) go.AddComponent<UnityEngine.UI.Image>();
            return go.AddComponent(type);
        }

        private static bool IsEngineAsset(Type type) =>
            typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)
            && !type.IsAbstract && (type.Namespace ?? string.Empty).StartsWith("UnityEngine");

        // The game's own view parts that are art and nothing else (an avatar picture): blank like the engine's.
        private static readonly Type[] ArtTypes = { typeof(ColorAvatar) };

        private static bool IsEngineType(Type type)
        {
            if (type == typeof(GameObject) || ArtTypes.Contains(type)) return true;
            if (!typeof(Component).IsAssignableFrom(type)) return false;
            string ns = type.Namespace ?? string.Empty;
            return ns.StartsWith("UnityEngine") || ns == "TMPro" || ns == "I2.Loc";
        }
    }
}
