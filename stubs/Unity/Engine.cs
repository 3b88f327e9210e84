// Stand-in for Unity's player loop, Time, Input, Event, Screen and PlayerPrefs. The host (the
// example or a test) runs each frame with Engine.RunFrame and the keys pressed in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a Unity message such as Awake or Update, if the component's class has it.</summary>
        internal static void Send(Component component, string message)
        {
            Type type = component.GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_messages[(type, message)] = method;
            }
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Advances the clocks, then calls Start (once) and Update on the enabled behaviours of
        /// active objects in the order they were created, then OnGUI once for each key pressed and
        /// once to repaint. The keys count as pressed during this frame only.
        /// </summary>
        public static void RunFrame(float deltaTime, params KeyCode[] keys)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            Input.s_keysDown = new HashSet<KeyCode>(keys);

            MonoBehaviour[] behaviours = Object.s_live.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!Runs(b)) continue;
                if (!b.m_started)
                {
                    b.m_started = true;
                    Send(b, "Start");
                }
                if (Runs(b)) Send(b, "Update");
            }

            IEnumerable<Event> events = keys.Select(k => new Event { type = EventType.KeyDown, keyCode = k }).Append(new Event { type = EventType.Repaint });
            foreach (Event e in events)
            {
                Event.current = e;
                foreach (MonoBehaviour b in behaviours)
                {
                    if (Runs(b)) Send(b, "OnGUI");
                }
            }
            Event.current = null;
            Input.s_keysDown.Clear();
        }

        private static bool Runs(MonoBehaviour b) => !b.m_destroyed && b.enabled && b.gameObject.activeInHierarchy;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();

        /// <summary>Set by the host.</summary>
        public static Vector3 mousePosition { get; set; }
        public static bool anyKeyDown => s_keysDown.Count > 0;

        public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);
    }

    public enum EventType { KeyDown, Repaint }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type;
        public KeyCode keyCode;
        public bool isKey => type == EventType.KeyDown;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") => s_strings.TryGetValue(key, out string value) ? value : defaultValue;
        public static void SetString(string key, string value) => s_strings[key] = value;
    }
}
