// Stand-in for FullSerializer: fsSerializer, a reflection serializer between objects and fsData.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer
{
    /// <summary>
    /// Writes primitives, strings, enums (by name), arrays, lists, dictionaries and objects (by their
    /// members, see Config). "$type" is written when the runtime type differs from the declared one;
    /// a class instance met again is written as {"$ref": id}, its first copy getting "$id".
    /// </summary>
    public class fsSerializer
    {
        public fsConfig Config { get; } = new fsConfig();

        readonly List<fsConverter> _converters = new List<fsConverter>();

        // Reference tracking for the outermost TrySerialize / TryDeserialize call and the calls nested in it.
        int _writeDepth, _readDepth;
        readonly Dictionary<object, int> _writtenIds = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        readonly List<fsData> _writtenData = new List<fsData>();
        readonly Dictionary<int, string> _refIds = new Dictionary<int, string>(); // only objects met again get an id
        readonly Dictionary<string, object> _readRefs = new Dictionary<string, object>();

        // Serialized members per type, for the Config they were found with.
        readonly Dictionary<Type, List<Member>> _members = new Dictionary<Type, List<Member>>();
        Type[] _membersAttributes;
        fsMemberSerialization _membersMode;

        static readonly Dictionary<string, Type> _typesByName = new Dictionary<string, Type>();

        public void AddConverter(fsConverter converter)
        {
            converter.Serializer = this;
            _converters.Add(converter);
        }

        fsConverter ConverterFor(Type type)
        {
            foreach (var c in _converters) if (c.CanProcess(type)) return c;
            return null;
        }

        public fsResult TrySerialize<T>(T instance, out fsData data)
        {
            return TrySerialize(typeof(T), instance, out data);
        }

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            if (_writeDepth++ == 0) { _writtenIds.Clear(); _writtenData.Clear(); _refIds.Clear(); }
            try { return Write(storageType, instance, out data); }
            finally { _writeDepth--; }
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object obj = instance;
            var result = TryDeserialize(data, typeof(T), ref obj);
            if (result.Failed) return result;
            if (obj == null) instance = default(T);
            else if (obj is T t) instance = t;
            else return result + fsResult.Fail("Deserialized a " + obj.GetType() + ", not a " + typeof(T));
            return result;
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            if (_readDepth++ == 0) _readRefs.Clear();
            try { return Read(data ?? new fsData(), storageType, ref result); }
            finally { _readDepth--; }
        }

        // ---- writing ----

        fsResult Write(Type storage, object value, out fsData data)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            storage = Nullable.GetUnderlyingType(storage) ?? storage;
            data = new fsData();
            if (value == null) return fsResult.Success;
            var type = value.GetType();
            var converter = ConverterFor(type);
            if (converter == null)
            {
                if (IsSimple(type)) { data = WriteSimple(value); return fsResult.Success; }
                if (value is IDictionary dictionary) return WriteDictionary(type, dictionary, out data);
                if (value is IList list) return WriteList(type, list, out data);
            }

            bool track = !type.IsValueType && (converter == null || converter.RequestCycleSupport(storage));
            bool typed = type != storage && (converter == null || converter.RequestInheritanceSupport(storage));
            int id = -1;
            if (track && _writtenIds.TryGetValue(value, out int seen))
            {
                var first = _writtenData[seen];
                if (first == null || first.Type == fsDataType.Object)
                {
                    if (!_refIds.TryGetValue(seen, out string refId))
                    {
                        _refIds[seen] = refId = _refIds.Count.ToString(CultureInfo.InvariantCulture);
                        if (first != null) AddMeta(first, "$id", new fsData(refId));
                    }
                    data = fsData.CreateDictionary();
                    data.AsDictionary["$ref"] = new fsData(refId);
                    return fsResult.Success;
                }
            }
            else if (track)
            {
                id = _writtenIds.Count;
                _writtenIds[value] = id;
                _writtenData.Add(null);
            }

            var callbacks = value as fsISerializationCallbacks;
            if (callbacks != null) callbacks.OnBeforeSerialize(storage);
            fsResult result;
            if (converter != null)
            {
                result = converter.TrySerialize(value, out data, type);
                data = data ?? new fsData();
            }
            else
            {
                data = fsData.CreateDictionary();
                if (id >= 0) _writtenData[id] = data;
                result = WriteMembers(value, type, data.AsDictionary);
            }
            // Only data that is a JSON object gets "$type" here, and reading looks for "$type"
            // only inside an object. The real FullSerializer wraps other data as {"$type": ...,
            // "$content": ...}.
            if (typed && data.Type == fsDataType.Object) AddMeta(data, "$type", new fsData(type.FullName));
            if (callbacks != null) callbacks.OnAfterSerialize(storage, ref data);
            if (id >= 0)
            {
                _writtenData[id] = data;
                if (_refIds.TryGetValue(id, out string refId) && data.Type == fsDataType.Object) AddMeta(data, "$id", new fsData(refId));
            }
            return result;
        }

        /// <summary>Adds a "$" key, keeping "$id" then "$type" ahead of the members.</summary>
        static void AddMeta(fsData data, string key, fsData value)
        {
            var dict = data.AsDictionary;
            var all = new List<KeyValuePair<string, fsData>>(dict);
            dict.Clear();
            foreach (var meta in new[] { "$id", "$type" })
            {
                if (meta == key) dict[key] = value;
                foreach (var kv in all) if (kv.Key == meta && meta != key) dict[meta] = kv.Value;
            }
            foreach (var kv in all) if (kv.Key != "$id" && kv.Key != "$type") dict[kv.Key] = kv.Value;
        }

        fsResult WriteMembers(object value, Type type, Dictionary<string, fsData> dict)
        {
            var result = fsResult.Success;
            foreach (var member in Members(type))
            {
                var r = Write(member.Type, member.Get(value), out fsData memberData);
                result.AddMessages(r);
                if (!r.Failed) dict[member.Name] = memberData;
            }
            return result;
        }

        static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        static fsData WriteSimple(object value)
        {
            switch (value)
            {
                case string s: return new fsData(s);
                case bool b: return new fsData(b);
                case char c: return new fsData(c.ToString());
                case Enum e: return new fsData(e.ToString());
                // Through its shortest text, so 0.1f is written as 0.1.
                case float f: return new fsData(double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
                case double d: return new fsData(d);
                case decimal m: return new fsData((double)m);
                case ulong u: return new fsData(unchecked((long)u));
                default: return new fsData(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
        }

        fsResult WriteList(Type type, IList list, out fsData data)
        {
            var elementType = type.IsArray ? type.GetElementType() : (GenericArguments(type, typeof(IList<>)) ?? new[] { typeof(object) })[0];
            data = fsData.CreateList();
            var result = fsResult.Success;
            foreach (var item in list)
            {
                var r = Write(elementType, item, out fsData itemData);
                result.AddMessages(r);
                data.AsList.Add(r.Failed ? new fsData() : itemData);
            }
            return result;
        }

        /// <summary>A JSON object; keys that are not strings are written as text (enums by name).</summary>
        fsResult WriteDictionary(Type type, IDictionary dictionary, out fsData data)
        {
            var args = GenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
            data = fsData.CreateDictionary();
            var result = fsResult.Success;
            foreach (DictionaryEntry entry in dictionary)
            {
                string key = entry.Key as string;
                if (key == null)
                {
                    Write(args[0], entry.Key, out fsData keyData);
                    key = KeyText(keyData);
                    if (key == null) { result.AddMessages(fsResult.Fail("Cannot write dictionary key " + entry.Key + " of " + type)); continue; }
                }
                var r = Write(args[1], entry.Value, out fsData valueData);
                result.AddMessages(r);
                if (!r.Failed) data.AsDictionary[key] = valueData;
            }
            return result;
        }

        static string KeyText(fsData key)
        {
            switch (key.Type)
            {
                case fsDataType.String: return key.AsString;
                case fsDataType.Int64: return key.AsInt64.ToString(CultureInfo.InvariantCulture);
                case fsDataType.Double: return key.AsDouble.ToString("R", CultureInfo.InvariantCulture);
                case fsDataType.Boolean: return key.AsBool ? "true" : "false";
                default: return null;
            }
        }

        // ---- reading ----

        fsResult Read(fsData data, Type storage, ref object result)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            var underlying = Nullable.GetUnderlyingType(storage);
            if (underlying != null && data.Type != fsDataType.Null) storage = underlying;
            if (data.Type == fsDataType.Null)
            {
                result = storage.IsValueType && underlying == null ? Activator.CreateInstance(storage) : null;
                return fsResult.Success;
            }

            var dict = data.Type == fsDataType.Object ? data.AsDictionary : null;
            if (dict != null && dict.TryGetValue("$ref", out fsData refData))
            {
                if (_readRefs.TryGetValue(MetaText(refData), out object found)) { result = found; return fsResult.Success; }
                return fsResult.Fail("No object with \"$id\" " + refData + " was read before its \"$ref\"");
            }

            var type = storage;
            var converter = ConverterFor(type);
            if (dict != null && dict.TryGetValue("$type", out fsData typeData) && (converter == null || converter.RequestInheritanceSupport(storage)))
            {
                type = typeData.Type == fsDataType.String ? FindType(typeData.AsString) : null;
                if (type == null) return fsResult.Fail("Unknown \"$type\" " + typeData);
                if (!storage.IsAssignableFrom(type)) return fsResult.Fail("\"$type\" " + type + " is not a " + storage);
                converter = ConverterFor(type);
            }
            string id = dict != null && dict.TryGetValue("$id", out fsData idData) ? MetaText(idData) : null;

            fsResult read;
            if (converter != null)
            {
                if (result == null) result = converter.CreateInstance(data, type);
                BeforeRead(id, storage, result, ref data);
                read = converter.TryDeserialize(data, ref result, type);
                AfterRead(id, storage, result);
                return read;
            }

            if (result != null && type.IsInstanceOfType(result) && !IsSimple(type)) type = result.GetType();
            else result = null;
            if (type == typeof(object)) type = NaturalType(data.Type);
            if (IsSimple(type)) return ReadSimple(data, type, out result);
            type = ConcreteCollection(type);
            if (type.IsArray) return ReadArray(data, type.GetElementType(), out result);
            if (typeof(IDictionary).IsAssignableFrom(type)) return ReadDictionary(data, type, ref result);
            if (typeof(IList).IsAssignableFrom(type)) return ReadList(data, type, ref result);

            if (dict == null) return fsResult.Fail("Expected an object for " + type + " but got " + data.Type + ": " + data);
            if (result == null)
            {
                if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters) return fsResult.Fail("Cannot create an instance of " + type + " (no \"$type\" given)");
                result = CreateObject(type);
            }
            BeforeRead(id, storage, result, ref data);
            read = data.Type == fsDataType.Object ? fsResult.Success : fsResult.Fail("Expected an object for " + type + " but got " + data.Type);
            foreach (var member in read.Failed ? new List<Member>() : Members(type))
            {
                if (!data.AsDictionary.TryGetValue(member.Name, out fsData memberData)) continue;
                object value = member.Get(result);
                var r = Read(memberData, member.Type, ref value);
                read.AddMessages(r);
                if (!r.Failed) member.Set(result, value);
            }
            AfterRead(id, storage, result);
            return read;
        }

        /// <summary>Registers the object under its "$id" and tells it that it is about to be read.</summary>
        void BeforeRead(string id, Type storage, object instance, ref fsData data)
        {
            if (id != null && instance != null) _readRefs[id] = instance;
            if (instance is fsISerializationCallbacks callbacks) callbacks.OnBeforeDeserialize(storage, ref data);
        }

        void AfterRead(string id, Type storage, object instance)
        {
            if (id != null && instance != null) _readRefs[id] = instance;
            if (instance is fsISerializationCallbacks callbacks) callbacks.OnAfterDeserialize(storage);
        }

        static string MetaText(fsData data)
        {
            return data.Type == fsDataType.Int64 ? data.AsInt64.ToString(CultureInfo.InvariantCulture) : data.Type == fsDataType.String ? data.AsString : data.ToString();
        }

        /// <summary>What an object-typed member becomes when the data names no type.</summary>
        static Type NaturalType(fsDataType dataType)
        {
            switch (dataType)
            {
                case fsDataType.Boolean: return typeof(bool);
                case fsDataType.Int64: return typeof(long);
                case fsDataType.Double: return typeof(double);
                case fsDataType.String: return typeof(string);
                case fsDataType.Array: return typeof(List<object>);
                default: return typeof(Dictionary<string, object>);
            }
        }

        static fsResult ReadSimple(fsData data, Type type, out object result)
        {
            result = null;
            var culture = CultureInfo.InvariantCulture;
            try
            {
                if (type == typeof(string) && data.Type == fsDataType.String) result = data.AsString;
                else if (type == typeof(bool) && data.Type == fsDataType.Boolean) result = data.AsBool;
                else if (type == typeof(char) && data.Type == fsDataType.String && data.AsString.Length == 1) result = data.AsString[0];
                else if (type.IsEnum && data.Type == fsDataType.String) result = Enum.Parse(type, data.AsString);
                else if (type.IsEnum && data.Type == fsDataType.Int64) result = Enum.ToObject(type, data.AsInt64);
                else if (type == typeof(ulong) && data.Type == fsDataType.Int64) result = unchecked((ulong)data.AsInt64);
                else if (type != typeof(bool) && type != typeof(char) && type != typeof(string) && !type.IsEnum && data.Type == fsDataType.Int64) result = Convert.ChangeType(data.AsInt64, type, culture);
                else if (type != typeof(bool) && type != typeof(char) && type != typeof(string) && !type.IsEnum && data.Type == fsDataType.Double) result = Convert.ChangeType(data.AsDouble, type, culture);
            }
            catch (Exception e) when (e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                return fsResult.Fail("Cannot read " + data + " as " + type + ": " + e.Message);
            }
            return result != null ? fsResult.Success : fsResult.Fail("Cannot read " + data + " as " + type);
        }

        fsResult ReadArray(fsData data, Type elementType, out object result)
        {
            result = null;
            if (data.Type != fsDataType.Array) return fsResult.Fail("Expected an array of " + elementType + " but got " + data.Type);
            var items = data.AsList;
            var array = Array.CreateInstance(elementType, items.Count);
            var r = fsResult.Success;
            for (int i = 0; i < items.Count; i++)
            {
                object item = null;
                var ri = Read(items[i], elementType, ref item);
                r.AddMessages(ri);
                if (!ri.Failed) array.SetValue(item, i);
            }
            result = array;
            return r;
        }

        /// <summary>Replaces the list's contents (the given list is reused when it has the right type).</summary>
        fsResult ReadList(fsData data, Type type, ref object result)
        {
            if (data.Type != fsDataType.Array) return fsResult.Fail("Expected an array for " + type + " but got " + data.Type);
            var elementType = (GenericArguments(type, typeof(IList<>)) ?? new[] { typeof(object) })[0];
            var list = (IList)(result ?? CreateObject(type));
            list.Clear();
            var r = fsResult.Success;
            foreach (var itemData in data.AsList)
            {
                object item = null;
                var ri = Read(itemData, elementType, ref item);
                r.AddMessages(ri);
                if (!ri.Failed) list.Add(item);
            }
            result = list;
            return r;
        }

        /// <summary>Replaces the dictionary's contents; keys are parsed back from their text.</summary>
        fsResult ReadDictionary(fsData data, Type type, ref object result)
        {
            if (data.Type != fsDataType.Object) return fsResult.Fail("Expected an object for " + type + " but got " + data.Type);
            var args = GenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
            var dictionary = (IDictionary)(result ?? CreateObject(type));
            dictionary.Clear();
            var r = fsResult.Success;
            foreach (var kv in data.AsDictionary)
            {
                object key;
                try
                {
                    key = args[0] == typeof(string) || args[0] == typeof(object) ? kv.Key
                        : args[0].IsEnum ? Enum.Parse(args[0], kv.Key)
                        : args[0] == typeof(char) ? kv.Key[0]
                        : Convert.ChangeType(kv.Key, args[0], CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    r.AddMessages(fsResult.Fail("Cannot read dictionary key \"" + kv.Key + "\" as " + args[0]));
                    continue;
                }
                object value = null;
                var rv = Read(kv.Value, args[1], ref value);
                r.AddMessages(rv);
                if (!rv.Failed) dictionary[key] = value;
            }
            result = dictionary;
            return r;
        }

        // ---- types and members ----

        /// <summary>The concrete List/Dictionary for a collection interface; other types as they are.</summary>
        static Type ConcreteCollection(Type type)
        {
            if (!type.IsInterface) return type;
            if (type == typeof(IList) || type == typeof(ICollection) || type == typeof(IEnumerable)) return typeof(List<object>);
            if (type == typeof(IDictionary)) return typeof(Dictionary<object, object>);
            if (!type.IsGenericType) return type;
            var def = type.GetGenericTypeDefinition();
            var args = type.GetGenericArguments();
            if (def == typeof(IDictionary<,>) || def == typeof(IReadOnlyDictionary<,>)) return typeof(Dictionary<,>).MakeGenericType(args);
            if (def == typeof(IList<>) || def == typeof(ICollection<>) || def == typeof(IEnumerable<>) || def == typeof(IReadOnlyList<>) || def == typeof(IReadOnlyCollection<>))
                return typeof(List<>).MakeGenericType(args);
            return type;
        }

        static Type[] GenericArguments(Type type, Type genericInterface)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface) return type.GetGenericArguments();
            foreach (var i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface) return i.GetGenericArguments();
            return null;
        }

        /// <summary>A new instance through any parameterless constructor, else without running one.</summary>
        internal static object CreateObject(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        /// <summary>A full or assembly-qualified name, looked up in every loaded assembly.</summary>
        static Type FindType(string name)
        {
            lock (_typesByName)
            {
                if (_typesByName.TryGetValue(name, out Type type)) return type;
                try { type = Type.GetType(name); } catch (Exception) { }
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    if (type == null) type = assembly.GetType(name);
                if (type != null) _typesByName[name] = type;
                return type;
            }
        }

        sealed class Member
        {
            public string Name;
            public Type Type;
            public FieldInfo Field;
            public PropertyInfo Property;

            public object Get(object instance)
            {
                return Field != null ? Field.GetValue(instance) : Property.GetValue(instance, BindingFlags.DoNotWrapExceptions, null, null, null);
            }

            public void Set(object instance, object value)
            {
                if (Field != null) Field.SetValue(instance, value);
                else Property.SetValue(instance, value, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }

        /// <summary>
        /// The serialized instance fields and read-write auto-properties of type and its bases, base members
        /// first; a derived member replaces a base one of the same name.
        /// </summary>
        List<Member> Members(Type type)
        {
            if (_membersAttributes != Config.SerializeAttributes || _membersMode != Config.DefaultMemberSerialization)
            {
                _members.Clear();
                _membersAttributes = Config.SerializeAttributes;
                _membersMode = Config.DefaultMemberSerialization;
            }
            if (_members.TryGetValue(type, out List<Member> members)) return members;

            members = new List<Member>();
            var index = new Dictionary<string, int>();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var t in chain)
            {
                var found = new List<Member>();
                foreach (var f in t.GetFields(declared))
                    if (!f.Name.StartsWith("<") && Included(f, f.FieldType, f.IsPublic, type.IsValueType && f.IsPublic))
                        found.Add(new Member { Name = f.Name, Type = f.FieldType, Field = f });
                foreach (var p in t.GetProperties(declared))
                    if (p.GetIndexParameters().Length == 0 && p.GetMethod != null && p.SetMethod != null
                        && Included(p, p.PropertyType, p.GetMethod.IsPublic && p.SetMethod.IsPublic && t.GetField("<" + p.Name + ">k__BackingField", declared) != null, false))
                        found.Add(new Member { Name = p.Name, Type = p.PropertyType, Property = p });
                foreach (var m in found)
                {
                    if (index.TryGetValue(m.Name, out int at)) members[at] = m;
                    else { index[m.Name] = members.Count; members.Add(m); }
                }
            }
            _members[type] = members;
            return members;
        }

        bool Included(MemberInfo member, Type memberType, bool isPublic, bool always)
        {
            if (Attribute.IsDefined(member, typeof(fsIgnoreAttribute), true) || Attribute.IsDefined(member, typeof(NonSerializedAttribute), true)) return false;
            if (typeof(Delegate).IsAssignableFrom(memberType) || memberType.IsPointer || memberType.IsByRefLike) return false;
            if (always) return true;
            foreach (var attribute in Config.SerializeAttributes ?? Type.EmptyTypes)
                if (Attribute.IsDefined(member, attribute, true)) return true;
            return isPublic && Config.DefaultMemberSerialization != fsMemberSerialization.OptIn;
        }
    }
}
