// Stand-in for FullSerializer: JSON text to and from fsData, through Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    public static class fsJsonParser
    {
        /// <summary>Parses JSON text; throws a JsonException on invalid input.</summary>
        public static fsData Parse(string input)
        {
            using (var reader = new JsonTextReader(new StringReader(input)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                var token = JToken.ReadFrom(reader);
                while (reader.Read())
                    if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("Unexpected text after the JSON value");
                return FromToken(token);
            }
        }

        static fsData FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = fsData.CreateDictionary();
                    foreach (var p in ((JObject)token).Properties()) dict.AsDictionary[p.Name] = FromToken(p.Value);
                    return dict;
                case JTokenType.Array:
                    var list = fsData.CreateList();
                    foreach (var item in (JArray)token) list.AsList.Add(FromToken(item));
                    return list;
                case JTokenType.Integer:
                    var v = ((JValue)token).Value;
                    return v is long l ? new fsData(l) : new fsData((double)token);
                case JTokenType.Float: return new fsData((double)token);
                case JTokenType.Boolean: return new fsData((bool)token);
                case JTokenType.Null:
                case JTokenType.Undefined: return new fsData();
                default: return new fsData((string)token);
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string PrettyJson(fsData data) { return ToToken(data).ToString(Formatting.Indented); }

        public static string CompressedJson(fsData data) { return ToToken(data).ToString(Formatting.None); }

        static JToken ToToken(fsData data)
        {
            switch (data.Type)
            {
                case fsDataType.Object:
                    var obj = new JObject();
                    foreach (KeyValuePair<string, fsData> kv in data.AsDictionary) obj.Add(kv.Key, ToToken(kv.Value));
                    return obj;
                case fsDataType.Array:
                    var arr = new JArray();
                    foreach (var item in data.AsList) arr.Add(ToToken(item));
                    return arr;
                case fsDataType.Double: return new JValue(data.AsDouble);
                case fsDataType.Int64: return new JValue(data.AsInt64);
                case fsDataType.Boolean: return new JValue(data.AsBool);
                case fsDataType.String: return new JValue(data.AsString);
                default: return JValue.CreateNull();
            }
        }
    }
}
