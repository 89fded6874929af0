/*
 * Holds serializable references to Unity assets as a guid and a type name rather than the object
 * itself, and defines an attribute that tags classes, structs or fields with a storage path and a
 * collect-all flag. Two references are equal when their guid strings match. A null reference
 * counts as equal to one whose guid is null or empty. Converting to bool is true only for a
 * non-null reference with a non-empty guid.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DLC
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class SeperateStorage : Attribute
    {
        public SeperateStorage() { }
        public string Path = string.Empty;
        public bool CollectAll = true;
    }


    public class ObjectRefBase
    {
        [SerializeField]
        public string guid;

        [SerializeField]
        public string typeName;

        public static bool operator != (ObjectRefBase x, ObjectRefBase y)
        {
            // When both sides exist, only guid is compared and typeName plays no part.
            if (!ReferenceEquals(x, null) && !ReferenceEquals(y, null))
                return x.guid != y.guid;
            // A missing side counts as unequal only if the other holds a guid.
            if (!ReferenceEquals(x, null) && ReferenceEquals(y, null))
                return !string.IsNullOrEmpty(x.guid);
            return !ReferenceEquals(y, null) && ReferenceEquals(x, null) && !string.IsNullOrEmpty(y.guid);
        }

        public static bool operator == (ObjectRefBase x, ObjectRefBase y)
        {
            if (!ReferenceEquals(x, null) && !ReferenceEquals(y, null))
                return x.guid == y.guid;
            if (!ReferenceEquals(x, null) && ReferenceEquals(y, null))
                return string.IsNullOrEmpty(x.guid);
            // Both null gives true; a null x against a y with a null or empty guid also gives
            // true.
            return ReferenceEquals(y, null) || !ReferenceEquals(x, null) || string.IsNullOrEmpty(y.guid);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectRefBase && this == (ObjectRefBase) obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static implicit operator bool(ObjectRefBase exists)
        {
            return !ReferenceEquals(exists, null) && exists.guid != null && exists.guid.Length > 0;
        }
    }


    [Serializable]
    public class ObjectRef<T> : ObjectRefBase where T : Object
    {
        public ObjectRef() { }

        #region Overrides of ObjectRefBase

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashing by guid puts references that compare equal by guid in the same bucket; a
            // null guid hashes to 0.
            return guid != null ? guid.GetHashCode() : 0;
        }

        #endregion
    }

    [Serializable] public class SpriteRef : ObjectRef<Sprite>
    {
        #region Overrides of ObjectRef<Sprite>

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return guid != null ? guid.GetHashCode() : 0;
        }

        #endregion
    }

}

/// <summary>
/// These subclasses fix T for prefabs, scenes and textures.
/// </summary>
[Serializable] public class PrefabRef : DLC.ObjectRef<GameObject> { }
[Serializable] public class SceneRef : DLC.ObjectRef<Object> { }
[Serializable] public class TextureRef : DLC.ObjectRef<Texture> { }
