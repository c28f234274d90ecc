// Stand-in for the Unity engine, which cannot be had here: only the members that the game's scripts use,
// and what the engine's part needs to make objects and send messages. It renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    public class Object {
        public string name;
    }

    public class MonoBehaviour : Object {
        // The engine calls Start, OnLevelWasLoaded and the like by name, private ones too.
        public void SendMessage(string methodName) {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
        }
    }

    public class GameObject : Object {
        static readonly List<GameObject> s_All = new List<GameObject>();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform(this);
            s_All.Add(this);
        }

        public static GameObject Find(string name) {
            return s_All.Find(o => o.name == name && o.activeSelf);
        }

        public void SetActive(bool value) {
            activeSelf = value;
        }
    }

    public class Transform {
        readonly List<Transform> m_Children = new List<Transform>();
        Transform m_Parent;
        public readonly GameObject gameObject;

        internal Transform(GameObject owner) {
            gameObject = owner;
        }

        public void SetParent(Transform parent) {
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent.m_Children.Add(this);
        }

        // Finds a descendant by its path of names, such as "a/b/c".
        public Transform Find(string path) {
            Transform found = this;
            foreach (string part in path.Split('/')) {
                found = found.m_Children.Find(c => c.gameObject.name == part);
                if (found == null) return null;
            }
            return found;
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    // Kept in memory for the life of the process.
    public static class PlayerPrefs {
        static readonly Dictionary<string, object> s_Prefs = new Dictionary<string, object>();

        public static void SetInt(string key, int value) { s_Prefs[key] = value; }
        public static int GetInt(string key) { return s_Prefs.GetValueOrDefault(key) as int? ?? 0; }
        public static void SetString(string key, string value) { s_Prefs[key] = value; }
        public static string GetString(string key) { return s_Prefs.GetValueOrDefault(key) as string ?? ""; }
        public static bool HasKey(string key) { return s_Prefs.ContainsKey(key); }
        public static void DeleteAll() { s_Prefs.Clear(); }
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, IPhonePlayer }

    public static class Application {
        // Both settable, so that a test can use a folder of its own, or be on IPhonePlayer.
        public static string persistentDataPath = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d")).FullName;
        public static RuntimePlatform platform = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    // Public fields to and from JSON; text that is not JSON throws ArgumentException.
    public static class JsonUtility {
        static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) {
            return JsonSerializer.Serialize(obj, obj.GetType(), s_Options);
        }

        public static T FromJson<T>(string json) {
            try {
                return JsonSerializer.Deserialize<T>(json, s_Options);
            } catch (JsonException e) {
                throw new ArgumentException(e.Message, e);
            }
        }
    }

    public struct Vector2 { }
    public struct Vector3 { }
    public struct Vector4 { }
    public class Collision { }
    public class Collider { }
}

namespace UnityEngine.UI {
    public class Selectable { }
}
