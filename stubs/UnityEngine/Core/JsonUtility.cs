// A plain stand-in for Unity's JsonUtility: the public and [SerializeField] fields as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => Write(obj).ToJsonString();

        /// <summary>
        /// Any type is read in this stub, including a top-level array, a primitive or a
        /// UnityEngine.Object type, unlike Unity, which accepts only plain classes and structs here
        /// and needs FromJsonOverwrite for a MonoBehaviour or ScriptableObject.
        /// </summary>
        public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T));

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Object.IsSerialized(f))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static JsonNode Write(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return JsonValue.Create(s);
                case bool b:
                    return JsonValue.Create(b);
                case Enum e:
                    return JsonValue.Create(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                case IConvertible c when value.GetType().IsPrimitive:
                    return JsonValue.Create(c.ToDouble(CultureInfo.InvariantCulture));
                case IList list:
                    var array = new JsonArray();
                    foreach (object item in list)
                    {
                        array.Add(Write(item));
                    }
                    return array;
            }
            // A UnityEngine.Object value also reaches this point and is written field by field in
            // this stub, unlike Unity, which writes such a reference as an instance ID.
            var node = new JsonObject();
            foreach (FieldInfo f in Fields(value.GetType()))
            {
                node[f.Name] = Write(f.GetValue(value));
            }
            return node;
        }

        private static object Read(JsonNode node, Type type)
        {
            if (node == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return node.GetValue<string>();
            }
            if (type == typeof(bool))
            {
                return node.GetValue<bool>();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, node.GetValue<long>());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(node.GetValue<double>(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray)
            {
                JsonArray items = node.AsArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Read(items[i], type.GetElementType()), i);
                }
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in node.AsArray())
                {
                    list.Add(Read(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            object obj = Activator.CreateInstance(type, true);
            JsonObject fields = node.AsObject();
            foreach (FieldInfo f in Fields(type))
            {
                if (fields.TryGetPropertyValue(f.Name, out JsonNode value))
                {
                    f.SetValue(obj, Read(value, f.FieldType));
                }
            }
            return obj;
        }
    }
}
