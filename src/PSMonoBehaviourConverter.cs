/*
 * FullSerializer converter for MonoBehaviour components whose class carries PSSerializable.
 * Singleton mode stores only the object's scene path and, on load, reuses the component already in
 * the scene. Instantiate mode makes an inactive instance, from a registered prefab or a new
 * GameObject. It then restores name, parent, transform and the PSSerialize members, activates the
 * object, and runs its parameterless PSOnSerialized methods. Relative paths depend on the root set
 * in PSRuntimeSerializerHelper.
 */
using System;
using System.Linq;
using UnityEngine;
using FullSerializer;
using System.Reflection;

/// <summary>
/// This converter advises FullSerializer on how to convert Unity types into JSON and back.
/// </summary>
public class PSMonoBehaviourConverter : fsConverter {

    public override bool CanProcess(Type type) {
        // Matches MonoBehaviour and every subclass of it.
        return typeof(MonoBehaviour).IsAssignableFrom(type);
    }

    public override object CreateInstance(fsData data, Type storageType) {

        // Inherit is false here, so the attribute must be declared on the concrete class itself,
        // not only on a base class.
        var serializableAttribute = storageType.GetCustomAttributes(typeof(PSSerializableAttribute), false).FirstOrDefault() as PSSerializableAttribute;

        if (serializableAttribute == null) {
            throw new Exception("Class " + storageType.GetFullName() + " must have the attribute PSSerializable!");
        }

        // Returning null leaves the instance for TryDeserialize to find through go_path.
        if (serializableAttribute.mode == PSSerializationMode.Singleton) {
            // Don't create instance, object has to be already in scene
            // Deserialization will take care of loading it
            return null;
        }
        else {
            Component instance;
            GameObject prefab;

            // Prefabs are registered by type through PSRuntimeSerializerHelper.RegisterPrefab, and
            // only the first registration per type is kept.
            if (PSRuntimeSerializerHelper.prefabs.TryGetValue(storageType, out prefab)) {
                // The clone stays inactive until its fields are restored, so its startup code does
                // not run on half-loaded state: it is made from the prefab set inactive for the copy.
                bool prefabActive = prefab.activeSelf;
                prefab.SetActive(false);
                GameObject prefabClone = GameObject.Instantiate(prefab);
                // Restores the prefab's own active flag, so the asset is left as it was found.
                prefab.SetActive(prefabActive);
                prefabClone.SetActive(false);
                // Takes the first component of the stored type on the clone's root object.
                instance = prefabClone.GetComponent(storageType);
            }
            else {
                GameObject go = new GameObject("des");
                go.SetActive(false);
                // Without a prefab, the component is added to a new GameObject that stays
                // inactive; go_name later renames it.
                instance = go.AddComponent(storageType);
            }

            return instance;
        }
    }

    public override bool RequestCycleSupport(Type storageType) {
        // No cycle-reference metadata is written around these objects.
        return false;
    }

    public override bool RequestInheritanceSupport(Type storageType) {
        // No type metadata is written, so the declared storage type decides the converter used on
        // load.
        return false;
    }

    /// <summary>
    /// Failures are merged into result and the member is left out of the dictionary, while the
    /// remaining members still get written.
    /// </summary>
    private void SerializeMember(ref fsResult result, ref fsData parent, string name, Type storageType, object obj) {

        fsData serialized;
        fsResult r = Serializer.TrySerialize(storageType, obj, out serialized);
        result.AddMessages(r);

        if (!r.Failed) {
            parent.AsDictionary[name] = serialized;
        }
    }

    public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType) {

        var serializableAttribute = storageType.GetCustomAttributes(typeof(PSSerializableAttribute), false).FirstOrDefault() as PSSerializableAttribute;

        if (serializableAttribute == null) {
            throw new Exception("Class " + storageType.GetFullName() + " must have the attribute PSSerializable!");
        }

        serialized = fsData.CreateDictionary();
        fsResult result = fsResult.Success;

        MonoBehaviour beh = (MonoBehaviour)instance;
        Transform t = beh.transform;


        if (serializableAttribute.mode == PSSerializationMode.Singleton) {
            string path = PSRuntimeSerializerHelper.GetGameObjectPath(t);
            // A full path from the scene's top, names joined by "/".
            SerializeMember(ref result, ref serialized, "go_path", typeof(string), path);
        }

        if (serializableAttribute.mode == PSSerializationMode.Instantiate) {

            // Null for a top-level object when no root is set, empty when the parent is the root,
            // and otherwise the parent's path below the root.
            string relativePath = PSRuntimeSerializerHelper.GetRelativePath(t);

            SerializeMember(ref result, ref serialized, "go_name", typeof(string), beh.gameObject.name);
            SerializeMember(ref result, ref serialized, "go_path", typeof(string), relativePath);

            SerializeMember(ref result, ref serialized, "transform_position", typeof(Vector3), t.position);
            SerializeMember(ref result, ref serialized, "transform_rotation", typeof(Quaternion), t.rotation);
            // Position and rotation are stored in world space and scale in local space.
            SerializeMember(ref result, ref serialized, "transform_scale", typeof(Vector3), t.localScale);

        }

        PSMemberInfo[] members = PSReflection.GetPSMembers(instance.GetType());

        foreach (PSMemberInfo mem in members) {

            object[] attributes = mem.GetCustomAttributes(typeof(PSSerializeAttribute), true);

            // Only members marked PSSerialize (inherited marks included) are written, each keyed
            // by its member name.
            if (attributes.Length == 0) continue;

            SerializeMember(ref result, ref serialized, mem.Name, mem.MemberType, mem.GetValue(instance));
            
        }
            
        return result;
    }

    /// <summary>
    /// Returns true only when the key is present and deserializes without failure. A missing key
    /// adds no message and leaves instance as it was.
    /// </summary>
    public bool DeserializeMember(ref fsResult result, ref fsData parent, string name, Type storageType, ref object instance) {

        fsData serialized;
        if (parent.AsDictionary.TryGetValue(name, out serialized)) {
            fsResult r = Serializer.TryDeserialize(serialized, storageType, ref instance);
            result.AddMessages(r);

            if (r.Failed) {
                return false;
            }

            return true;
        }
        return false;
    }

    public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType) {

        var serializableAttribute = storageType.GetCustomAttributes(typeof(PSSerializableAttribute), false).FirstOrDefault() as PSSerializableAttribute;

        if (serializableAttribute == null) {
            throw new Exception("Class " + storageType.GetFullName() + " must have the attribute PSSerializable!");
        }

        fsResult result = fsResult.Success;

        // The data must be a JSON object; otherwise the method returns before touching any state.
        result += CheckType(data, fsDataType.Object);
        if (result.Failed) {
            return result;
        }

        Transform t = null;

        if (serializableAttribute.mode == PSSerializationMode.Singleton) {

            object path = string.Empty;

            // Singleton data must carry go_path naming a scene object that has this component,
            // since t comes from that object.
            if (DeserializeMember(ref result, ref data, "go_path", typeof(string), ref path)) {
                GameObject go = GameObject.Find((string)path);
                instance = go.GetComponent(storageType);
                t = go.transform;
            }
        }

        if (serializableAttribute.mode == PSSerializationMode.Instantiate) {
            
            // Instantiate mode relies on the inactive instance made by CreateInstance.
            MonoBehaviour beh = (MonoBehaviour)instance;
            t = beh.transform;

            object value = string.Empty;

            if (DeserializeMember(ref result, ref data, "go_name", typeof(string), ref value)) t.gameObject.name = (string)value;

            value = string.Empty;

            // The parent is set before the transform values are applied, so the local scale below
            // is relative to the new parent.
            if (DeserializeMember(ref result, ref data, "go_path", typeof(string), ref value)) t.parent = PSRuntimeSerializerHelper.GetRelativeTransform((string)value);

            // Each seed gives the read a start value of the right type and resets value so the
            // previous member does not carry over.
            value = Vector3.zero;

            if (DeserializeMember(ref result, ref data, "transform_position", typeof(Vector3), ref value)) t.position = (Vector3) value;

            value = Quaternion.identity;

            if (DeserializeMember(ref result, ref data, "transform_rotation", typeof(Quaternion), ref value)) t.rotation = (Quaternion)value;

            value = Vector3.one;

            if (DeserializeMember(ref result, ref data, "transform_scale", typeof(Vector3), ref value)) t.localScale = (Vector3)value;
        }

        PSMemberInfo[] members = PSReflection.GetPSMembers(instance.GetType());

        foreach (PSMemberInfo mem in members) {

            object[] attributes = mem.GetCustomAttributes(typeof(PSSerializeAttribute), true);

            if (attributes.Length == 0) continue;

            // The current value is passed in as the starting point, and it is written back only on
            // success.
            object value = mem.GetValue(instance);
            if (DeserializeMember(ref result, ref data, mem.Name, mem.MemberType, ref value)) {
                mem.SetValue(instance, value);
            }
        }

        // Enable gameobject
        t.gameObject.SetActive(true);

        // Call the OnSerialized methods
        var methods = instance.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        // Runs after activation, so Unity's activation callbacks fire before these methods, with
        // members already restored. Order follows GetMethods, which .NET does not fix.
        foreach (var method in methods) {

            object[] attributes = method.GetCustomAttributes(typeof(PSOnSerializedAttribute), true);

            if (attributes.Length == 0) continue;

            ParameterInfo[] args = method.GetParameters();

            // Methods that take parameters are skipped without any message.
            if (args.Length > 0) {
                continue;
            }

            method.Invoke(instance, null);
        }

        return result;
    }
}
