// Stand-in for the game engine's runtime services: time, keyboard input, application paths,
// console log, JSON serialization of [Serializable] classes, yield instructions and the
// serialization attributes (which carry no behaviour here).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
        public static float time => (float)Engine.Now;
    }

    public static class Input
    {
        /// <summary>True in the frame in which the host pressed that key; case is ignored.</summary>
        public static bool GetKeyDown(string name) => Engine.Keys.Contains(name.ToLowerInvariant());
    }

    public enum NetworkReachability
    {
        NotReachable
    }

    public static class Application
    {
        /// <summary>The folder "save" in the working directory unless the host sets another.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "save");

        /// <summary>
        /// Always reports no connection, unlike Unity, which reports the device's real
        /// reachability.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Writes and reads what the engine would serialize: public and [SerializeField] fields
    /// (auto-property backing fields included) of [Serializable] classes, lists and vectors.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => Write(obj)?.ToJsonString();

        public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T), Activator.CreateInstance(typeof(T), true));

        private static JsonNode Write(object value)
        {
            switch (value)
            {
                case null:
                    // A null field is written as JSON null, unlike Unity, which writes an empty
                    // string or an object of default values in its place.
                    return null;
                case string text:
                    return JsonValue.Create(text);
                case bool flag:
                    return JsonValue.Create(flag);
                case int number:
                    return JsonValue.Create(number);
                case long number:
                    return JsonValue.Create(number);
                case float number:
                    return JsonValue.Create(number);
                case Enum e:
                    return JsonValue.Create(Convert.ToInt32(e));
                case IList list:
                    return new JsonArray(list.Cast<object>().Select(Write).ToArray());
            }
            var node = new JsonObject();
            foreach (var field in Engine.SerializedFields(value.GetType()))
            {
                node[field.Name] = Write(field.GetValue(value));
            }
            return node;
        }

        private static object Read(JsonNode node, Type type, object instance = null)
        {
            if (node == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (node is JsonValue)
            {
                return node.Deserialize(type);
            }
            if (node is JsonArray array)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in array)
                {
                    list.Add(Read(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            instance ??= Engine.New(type);
            foreach (var field in Engine.SerializedFields(type))
            {
                if (((JsonObject)node).TryGetPropertyValue(field.Name, out var value))
                {
                    field.SetValue(instance, Read(value, field.FieldType));
                }
            }
            return instance;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForFixedUpdate { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
