// A stand-in for the Unity engine, written for this project; not Unity's code.
// The player's answers about itself and its device, logging, the inspector's settings and the attributes.
using System;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in runs as a built player; its host may set isPlaying to false to play the editor's edit mode.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Unity's isPlaying is read-only; this stub lets a host set it.
        /// </summary>
        public static bool isPlaying { get; set; } = true;
        /// <summary>
        /// Always false here, unlike Unity, where it is true inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
    }

    /// <summary>
    /// A stand-in device: no graphics hardware, the machine's own processors and memory.
    /// </summary>
    public static class SystemInfo
    {
        public static string graphicsDeviceName { get { return "Stand-in device (no GPU)"; } }
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
        public static string graphicsDeviceVendor { get { return "none"; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "none"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static bool graphicsMultiThreaded { get { return false; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static bool supportsComputeShaders { get { return true; } }
        public static bool supportsInstancing { get { return true; } }
        public static int systemMemorySize { get { return (int) (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Sets the serialized fields named in the JSON object, as the inspector does.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var document = JsonDocument.Parse(json))
                foreach (var property in document.RootElement.EnumerateObject())
                {
                    var field = objectToOverwrite.GetType().GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field == null || !field.IsDefined(typeof(SerializeField)) && (!field.IsPublic || field.IsDefined(typeof(NonSerializedAttribute)))) continue;
                    field.SetValue(objectToOverwrite, property.Value.Deserialize(field.FieldType));
                }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
