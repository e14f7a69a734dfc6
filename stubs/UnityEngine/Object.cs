// A stand-in for the Unity engine, written for this project; not Unity's code.
// Scene objects: components live on game objects and receive the messages that the caller sends them.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastInstanceId;

        private readonly int _instanceId = Interlocked.Increment(ref _lastInstanceId);

        public string name { get; set; }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public static void DestroyImmediate(Object obj)
        {
            // Passing a component or anything other than a GameObject does nothing here, whereas
            // Unity's DestroyImmediate destroys a component on its own.
            if (!(obj is GameObject gameObject)) return;

            foreach (var component in gameObject.Components) component.Invoke("OnDisable");
            foreach (var component in gameObject.Components) component.Destroyed();
            gameObject.Components.Clear();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            component.Added();
            // Unity calls Awake before OnEnable when a component is added; this stub sends no
            // Awake.
            component.Invoke("OnEnable");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in Components)
                if (component is T found) return found;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Calls the method of that name on every behaviour of the game object.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // A component without the method is skipped silently. Unity's SendMessage, with its
            // default options, logs an error when no receiver has the method.
            foreach (var component in gameObject.Components.ToArray()) component.Invoke(methodName);
        }

        internal virtual void Added()
        {
        }

        internal virtual void Destroyed()
        {
            Invoke("OnDestroy");
        }

        internal void Invoke(string methodName)
        {
            if (!(this is MonoBehaviour)) return;
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null) method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }

        /// <summary>
        /// Nothing rotates in the stand-in, so a direction stays as it is.
        /// </summary>
        public Vector3 TransformDirection(Vector3 direction)
        {
            return direction;
        }
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> _cameras = new List<Camera>();

        public static Camera[] allCameras { get { return _cameras.ToArray(); } }

        internal override void Added()
        {
            _cameras.Add(this);
        }

        internal override void Destroyed()
        {
            _cameras.Remove(this);
        }
    }
}
