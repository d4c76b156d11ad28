// Stand-in for the Unity engine: objects, components and the transform hierarchy (no scale, no rendering).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only null tests false here; in Unity a destroyed object tests false as well.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;

        // Instantiate copies a GameObject, active, with its children and its components' fields.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be copied here, since a component argument gives a null
            // reference. The clone also starts active even when the original is inactive, as the
            // sound prefabs are; Unity keeps the original's active state.
            GameObject copy = (original as GameObject).Clone(null);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy as T;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in Engine.objects)
            {
                if (gameObject.live)
                {
                    foreach (Component component in gameObject.components)
                    {
                        if (component is T match)
                        {
                            found.Add(match);
                        }
                    }
                }
            }
            return found.ToArray();
        }

        internal Object Copy() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf { get; private set; }

        public Transform transform => (Transform)components[0];

        internal bool live => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.live);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Awake runs at once here, even on an inactive object; Unity holds it back until the
            // object first becomes active.
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T match)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// Inactive objects are searched too; Unity's default skips components on inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                found = found ?? child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        // Calls the method of that name, private ones too, on every behaviour of this object.
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            foreach (Component component in components.ToArray())
            {
                (component as MonoBehaviour)?.Call(methodName);
            }
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name) { tag = tag, layer = layer };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            foreach (Component component in components)
            {
                if (!(component is Transform))
                {
                    // MemberwiseClone copies every field, private ones too, and shares arrays and
                    // object references with the original. Unity copies only serialized fields,
                    // clones arrays, and points references inside the copied hierarchy at the
                    // copy.
                    Component copied = (Component)component.Copy();
                    copied.gameObject = copy;
                    copy.components.Add(copied);
                }
            }
            foreach (Component component in copy.components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.started = false;
                    behaviour.Call("Awake");
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Clone(copy.transform);
            }
            return copy;
        }
    }

    public enum SendMessageOptions
    {
        DontRequireReceiver
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag => gameObject.tag;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(System.Collections.IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }

        internal void Call(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public enum Space
    {
        World
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        // Setting the parent keeps the world pose.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform root => parent == null ? this : parent.root;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;

        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += translation;
        }
    }

    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public class AudioClip : Object
    {
    }

    // Keeps what it is asked to play; no sound leaves the machine.
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float pitch = 1f;
        public float volume = 1f;
        /// <summary>
        /// This is only stored: nothing plays the source on Awake here, unlike Unity.
        /// </summary>
        public bool playOnAwake = true;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }
}
