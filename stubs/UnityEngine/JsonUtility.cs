// Stands in for UnityEngine.JsonUtility over Newtonsoft.Json, with the engine serializer's rules:
// fields only (public or [SerializeField]), no statics, properties or dictionaries, enums as numbers,
// no nulls written for serializable classes, strings or arrays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private class FieldsOnly : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                List<JsonProperty> props = new List<JsonProperty>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Fields of any class type are written here when they are not null,
                        // whether or not the class carries [Serializable]. Unity's serializer
                        // skips fields of plain classes that lack that attribute.
                        if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)
                            || typeof(IDictionary).IsAssignableFrom(f.FieldType)) continue;
                        JsonProperty p = CreateProperty(f, memberSerialization);
                        p.Readable = p.Writable = true;
                        p.ValueProvider = new NoNulls(f);
                        props.Add(p);
                    }
                }
                return props;
            }
        }

        /// <summary>Reads a field as the engine writes it: a default instance instead of null.</summary>
        private class NoNulls : IValueProvider
        {
            private readonly FieldInfo field;
            public NoNulls(FieldInfo field) { this.field = field; }

            public void SetValue(object target, object value) { field.SetValue(target, value); }

            public object GetValue(object target)
            {
                return Fill(field.GetValue(target), field.FieldType);
            }

            private static object Fill(object value, Type type)
            {
                if (type == typeof(string)) return value ?? string.Empty;
                Type element = type.IsArray ? type.GetElementType()
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (element != null)
                {
                    IList list = (IList)value;
                    IList copy = type.IsArray ? (IList)Array.CreateInstance(element, list == null ? 0 : list.Count) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; list != null && i < list.Count; i++)
                    {
                        if (type.IsArray) copy[i] = Fill(list[i], element);
                        else copy.Add(Fill(list[i], element));
                    }
                    return copy;
                }
                if (value == null && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false))
                    return Activator.CreateInstance(type);
                return value;
            }
        }

        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        });

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            StringWriter sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (JsonTextWriter w = new JsonTextWriter(sw))
            {
                w.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                w.Indentation = 4;
                serializer.Serialize(w, obj);
            }
            return sw.ToString();
        }

        /// <summary>Null for null or empty text; fields missing from the text keep their initial values.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            try
            {
                using (JsonTextReader r = new JsonTextReader(new StringReader(json)))
                {
                    T result = serializer.Deserialize<T>(r);
                    if (r.Read() && r.TokenType != JsonToken.Comment) throw new JsonReaderException("Additional text after the JSON value.");
                    return result;
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}
