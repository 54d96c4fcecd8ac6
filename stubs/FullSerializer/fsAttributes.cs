// Stand-in for FullSerializer: the member attributes, the configuration and the callback interface.
using System;

namespace FullSerializer
{
    /// <summary>The member is never serialized.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsIgnoreAttribute : Attribute { }

    /// <summary>The member is serialized even when it is not public.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsPropertyAttribute : Attribute { }

    public enum fsMemberSerialization { OptIn, OptOut, Default }

    public class fsConfig
    {
        /// <summary>Attributes that mark a member as serialized (the only ones in OptIn mode).</summary>
        public Type[] SerializeAttributes = { typeof(UnityEngine.SerializeField), typeof(fsPropertyAttribute) };
        /// <summary>Default and OptOut: public members plus marked ones; OptIn: marked ones only.</summary>
        public fsMemberSerialization DefaultMemberSerialization = fsMemberSerialization.Default;
    }

    /// <summary>Implemented by objects that want to hear when they are serialized or deserialized.</summary>
    public interface fsISerializationCallbacks
    {
        void OnBeforeSerialize(Type storageType);
        void OnAfterSerialize(Type storageType, ref fsData data);
        void OnBeforeDeserialize(Type storageType, ref fsData data);
        void OnAfterDeserialize(Type storageType);
    }
}
