/*
 * Marker attributes read through reflection by the converter. PSSerialize selects the members to
 * store, PSSerializable gives each class its Singleton or Instantiate mode, and PSOnSerialized
 * marks methods to run after load.
 */
using System;
using UnityEngine;

/// <summary>
/// Indicates that this property / field should be serialized.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple=false)]
public class PSSerializeAttribute: Attribute {
    public PSSerializeAttribute() {

    }

}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class PSSerializableAttribute : Attribute {
    
    /// <summary>
    /// The converter reads this without inheritance, so each concrete class needs its own.
    /// </summary>
    public PSSerializationMode mode;

    public PSSerializableAttribute(PSSerializationMode mode) {
        this.mode = mode;
    }
}

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class PSOnSerializedAttribute : Attribute {

    /// <summary>
    /// Only parameterless methods marked with this are invoked.
    /// </summary>
    public PSOnSerializedAttribute() {

    }

}
