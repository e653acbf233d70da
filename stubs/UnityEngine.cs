// Stand-in for the Unity engine and the two engine packages the plug-in uses (TextMeshPro and
// I2 Localization): plain objects, coroutines stepped by the host's frame loop, and JSON through
// Newtonsoft.Json. No scenes, rendering or serialization callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        // There are no scene loads here, so every object already survives them.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        // One list for every behaviour: the engine steps all running coroutines once a frame.
        private static readonly List<IEnumerator> running = new List<IEnumerator>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // As in the engine, the routine runs at once up to its first yield.
            if (routine.MoveNext())
            {
                running.Add(routine);
            }
            return new Coroutine();
        }

        // The engine's frame loop: the host calls it once a frame. `yield return null` resumes on
        // the next frame, a WaitUntil on the first frame its predicate holds.
        public static void RunFrame()
        {
            foreach (IEnumerator routine in running.ToArray())
            {
                bool waiting = routine.Current is WaitUntil wait && wait.keepWaiting;
                if (!waiting && !routine.MoveNext())
                {
                    running.Remove(routine);
                }
            }
        }
    }

    public sealed class Coroutine
    {
    }

    public sealed class WaitUntil
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public bool keepWaiting => !predicate();
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}

namespace I2.Loc
{
    public class Localize : UnityEngine.MonoBehaviour
    {
        public string Term;

        // Writes the term's translation into the text beside this component.
        public void OnLocalize(bool Force = false)
        {
            GetComponent<TMPro.TMP_Text>().text = Term.Localize();
        }
    }
}
