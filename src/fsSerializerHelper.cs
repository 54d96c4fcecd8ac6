using FullInspector;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Helper class for the full serializer. Supplies two methods - Serialize and Deserialize.
/// This serializer DOES support reference cycles (in fact, it supports infinite loops!).
/// DOES NOT support revision restoration.
/// </summary>
public static class fsSerializerHelper {

    /// <summary>
    /// One default-config serializer shared by all calls.
    /// </summary>
    private static readonly fsSerializer _serializer = new fsSerializer();
    
    public static fsConfig config {
        get {
            return _serializer.Config;
        }
    }

    /// <summary>
    /// Serialize the given object using the full serializer. Returns the JSON on success.
    /// </summary>
    /// <param name="value">The object to serialize.</param>
    /// <param name="pretty">If this should be a pretty JSON string or not.</param>
    public static string Serialize<T>(T value, bool pretty = false)
        where T : class {

        fsData data;
        // Any failure or warning throws rather than returning partial JSON.
        _serializer.TrySerialize(value, out data).AssertSuccessWithoutWarnings();
        if (pretty) return fsJsonPrinter.PrettyJson(data);
        else return fsJsonPrinter.CompressedJson(data);
    }

    /// <summary>
    /// Nondestructively deserializes the given serialized state into a new instance of type T.
    /// </summary>
    /// <typeparam name="T">The object type to deserialize.</typeparam>
    /// <param name="serializedState">The serialized JSON state to deserialize.</param>
    public static T Deserialize<T>(string serializedState)
        where T : class {

        fsData data = fsJsonParser.Parse(serializedState);
        T result = null;
        // Starting from null lets the serializer create the instance.
        _serializer.TryDeserialize(data, ref result).AssertSuccessWithoutWarnings();
        return result;
    }

    /// <summary>
    /// Deserializes the given serialized state into the given existing instance. If any fields exist on the
    /// instance but not in the serialized state, their state will persist. This also supports auto-property
    /// state restoration.
    /// </summary>
    /// <param name="serializedState">The serialized JSON state.</param>
    /// <param name="obj">The instance object to deserialize into.</param>
    /// <typeparam name="T">The object type to deserialize.</typeparam>
    public static void Deserialize<T>(string serializedState, ref T obj)
        where T : class {
        
        fsData data = fsJsonParser.Parse(serializedState);
        // Fields absent from the JSON keep their current values on obj.
        _serializer.TryDeserialize(data, ref obj).AssertSuccessWithoutWarnings();
    }
}
