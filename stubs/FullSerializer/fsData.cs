// Stand-in for FullSerializer: fsData, the JSON-like tree that the serializer writes and reads.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

    public sealed class fsData
    {
        object _value;

        public fsDataType Type { get; private set; }

        public fsData() { Type = fsDataType.Null; }
        public fsData(bool value) { Type = fsDataType.Boolean; _value = value; }
        public fsData(double value) { Type = fsDataType.Double; _value = value; }
        public fsData(long value) { Type = fsDataType.Int64; _value = value; }
        public fsData(string value) { if (value != null) { Type = fsDataType.String; _value = value; } else Type = fsDataType.Null; }
        public fsData(List<fsData> list) { Type = fsDataType.Array; _value = list; }
        public fsData(Dictionary<string, fsData> dict) { Type = fsDataType.Object; _value = dict; }

        /// <summary>
        /// This returns a new object on every read, unlike FullSerializer, which shares one static
        /// Null instance.
        /// </summary>
        public static fsData Null { get { return new fsData(); } }
        public static fsData CreateDictionary() { return new fsData(new Dictionary<string, fsData>()); }
        public static fsData CreateList() { return new fsData(new List<fsData>()); }

        public bool IsNull { get { return Type == fsDataType.Null; } }
        public bool AsBool { get { return (bool)Get(fsDataType.Boolean); } }
        public double AsDouble { get { return (double)Get(fsDataType.Double); } }
        public long AsInt64 { get { return (long)Get(fsDataType.Int64); } }
        public string AsString { get { return (string)Get(fsDataType.String); } }
        public List<fsData> AsList { get { return (List<fsData>)Get(fsDataType.Array); } }
        public Dictionary<string, fsData> AsDictionary { get { return (Dictionary<string, fsData>)Get(fsDataType.Object); } }

        object Get(fsDataType wanted)
        {
            // A wrong type throws InvalidOperationException here, while FullSerializer throws
            // InvalidCastException.
            if (Type != wanted) throw new InvalidOperationException("fsData is " + Type + ", not " + wanted);
            return _value;
        }

        public override string ToString() { return fsJsonPrinter.CompressedJson(this); }
    }
}
