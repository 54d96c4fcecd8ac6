using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Helper class for the full serializer. Supplies two methods - Serialize and Deserialize.
/// This serializer DOES support reference cycles (in fact, it supports infinite loops!).
/// DOES NOT support revision restoration.
/// </summary>
public static class PSRuntimeSerializerHelper {

    public static readonly fsSerializer serializer;
    public static readonly fsSerializer markedSerializer;

    static PSRuntimeSerializerHelper() {
        serializer = new fsSerializer();
        // Both serializers route MonoBehaviours through the converter; they differ only for nested
        // plain objects.
        serializer.AddConverter(new PSMonoBehaviourConverter());
        
        markedSerializer = new fsSerializer();
        markedSerializer.AddConverter(new PSMonoBehaviourConverter());
        markedSerializer.Config.SerializeAttributes = new Type[] { typeof(PSSerializeAttribute) };
        markedSerializer.Config.DefaultMemberSerialization = fsMemberSerialization.OptIn;
    }

    /// <summary>
    /// One prefab per component type; later registrations for the same type are ignored.
    /// </summary>
    internal static readonly Dictionary<Type, GameObject> prefabs = new Dictionary<Type, GameObject>();
    
    private static Transform _currentRoot;
    internal static Transform currentRoot {
        get {
            return _currentRoot;
        }
        private set {
            _currentRoot = value;
            if (value == null) {
                currentRootPath = null;
            }
            else {
                // Full path is cached so relative paths can be cut from it.
                currentRootPath = GetGameObjectPath(value);
            }
        }
    }
    internal static string currentRootPath { get; private set; }

    public static string GetGameObjectPath(Transform transform) {

        string path = transform.name;

        while (transform.parent != null) {
            transform = transform.parent;
            // Names joined with slashes from the scene root down, such as "Level/Props/Box".
            path = transform.name + "/" + path;
        }

        return path;

    }

    public static string GetRelativePath(Transform transform) {

        // With no root, top-level objects store null, which on load leaves them without a parent,
        // and others their parent's whole path.
        if (transform.parent == null && currentRoot == null) return null;
        if (transform.parent == null) throw new Exception("Object is not relative to current root");
        if (transform.parent == currentRoot) return string.Empty;

        string path = GetGameObjectPath(transform.parent);
        if (currentRoot == null) return path;

        if (!path.StartsWith(currentRootPath + "/")) throw new Exception("Object is not relative to current root");

        // Strips the root path and its slash: root "Level", parent "Level/Props/A" gives
        // "Props/A".
        return path.Substring(currentRootPath.Length + 1);
    }

    public static Transform GetRelativeTransform(string relativePath) {
        
        if (relativePath == null) return null;
        // An empty path means directly under the root.
        if (relativePath.Equals(string.Empty)) return currentRoot;
        // With no root, the path is a whole path from the scene's top.
        if (currentRoot == null) return GameObject.Find("/" + relativePath).transform;

        return currentRoot.Find(relativePath);
    }

    public static void RegisterPrefab(Type type, GameObject prefab) {
        if (!prefabs.ContainsKey(type)) prefabs.Add(type, prefab);
    }

    /// <summary>
    /// Serialize the given object using the full serializer. Returns the JSON on success.
    /// </summary>
    /// <param name="value">The object to serialize.</param>
    /// <param name="root">The root transform that relative object paths are resolved against.</param>
    /// <param name="useMarkedSerializerForNested">If the marked serializer, which only serializes members marked with the attribute PSSerializeAttribute, should be used for nested objects</param>
    /// <param name="pretty">If this should be a pretty JSON string or not.</param>
    public static string Serialize<T>(T value, Transform root = null, bool useMarkedSerializerForNested = false, bool pretty = false)
        where T : class {

        // The root is static shared state for the whole pass, so concurrent calls with different
        // roots would clash.
        currentRoot = root;

        fsData data;
        if (useMarkedSerializerForNested) markedSerializer.TrySerialize(value, out data).AssertSuccessWithoutWarnings();
        else serializer.TrySerialize(value, out data).AssertSuccessWithoutWarnings();

        if (pretty) return fsJsonPrinter.PrettyJson(data);
        else return fsJsonPrinter.CompressedJson(data);
    }

    /// <summary>
    /// Nondestructively deserializes the given serialized state into a new instance of type T.
    /// </summary>
    /// <typeparam name="T">The object type to deserialize.</typeparam>
    /// <param name="serializedState">The serialized JSON state to deserialize.</param>
    public static T Deserialize<T>(string serializedState, Transform root = null, bool useMarkedSerializerForNested = false)
        where T : class {

        // Must be the same root used when serializing, or relative parents resolve wrongly.
        currentRoot = root;

        fsData data = fsJsonParser.Parse(serializedState);
        T result = null;
        if (useMarkedSerializerForNested) markedSerializer.TryDeserialize(data, ref result).AssertSuccessWithoutWarnings();
        else serializer.TryDeserialize(data, ref result).AssertSuccessWithoutWarnings();
        return result;
    }
}
