// Stand-in for FullSerializer: fsConverter, the base of custom converters given to fsSerializer.AddConverter.
using System;

namespace FullSerializer
{
    public abstract class fsConverter
    {
        /// <summary>The serializer this converter was added to (set by AddConverter).</summary>
        public fsSerializer Serializer;

        /// <summary>Whether this converter handles values of the given type.</summary>
        public abstract bool CanProcess(Type type);

        /// <summary>Creates the instance to fill when deserializing with no instance given.</summary>
        public virtual object CreateInstance(fsData data, Type storageType) { return fsSerializer.CreateObject(storageType); }

        /// <summary>false: instances are written in full each time, without "$id"/"$ref".</summary>
        public virtual bool RequestCycleSupport(Type storageType) { return true; }

        /// <summary>false: no "$type" is written or read.</summary>
        public virtual bool RequestInheritanceSupport(Type storageType) { return true; }

        /// <summary>storageType is the instance's runtime type.</summary>
        public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);

        /// <summary>storageType is the declared type, or the one named by "$type".</summary>
        public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

        protected fsResult CheckType(fsData data, fsDataType type)
        {
            if (data.Type == type) return fsResult.Success;
            return fsResult.Fail(GetType().Name + " expected " + type + " but got " + data.Type + " in " + data);
        }
    }
}
