// Stand-in for the Unity engine: objects, components and the hierarchy, written from what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        /// <summary>
        /// worldPositionStays is ignored in this stub. Given a component, Unity copies its whole
        /// GameObject and returns the copy's component, while this stub makes a bare instance with
        /// no GameObject.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is not GameObject gameObject)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType());
                copy.name = original.name + "(Clone)";
                CopyFields(original, copy, map);
                Engine.Call(copy, "Awake");
                Engine.Call(copy, "OnEnable");
                return (T)copy;
            }

            var loading = Engine.loading;
            Engine.loading = true;
            var clone = CloneTree(gameObject, map);
            foreach (var pair in map)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            clone.name += "(Clone)";
            clone.transform.SetParent(parent);
            Engine.loading = loading;
            Engine.Refresh(clone);
            return (T)(Object)clone;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<object, object> map)
        {
            var clone = new GameObject(original.name, original.transform.GetType()) { tag = original.tag, active = original.active };
            map[original.transform] = clone.transform;
            foreach (var component in original.components.Skip(1))
            {
                map[component] = clone.AddComponent(component.GetType());
            }
            foreach (var child in original.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform);
            }
            map[original] = clone;
            return clone;
        }

        /// <summary>
        /// Copies serialized fields (public or [SerializeField]); references into the cloned tree
        /// point at the clone's counterparts and each UnityEvent is the clone's own.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (var type = source.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        continue;
                    var value = field.GetValue(source);
                    if (value is UnityEvent)
                        value = new UnityEvent();
                    else if (value != null && map.TryGetValue(value, out var counterpart))
                        value = counterpart;
                    field.SetValue(target, value);
                }
            }
        }

        public static void Destroy(Object obj)
        {
            // Only GameObjects can be destroyed in this stub: a component fails the cast, where
            // Unity destroys just that component.
            Engine.destroyQueue.Add((GameObject)obj);
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
        {
            return Engine.objects
                .Where(go => findObjectsInactive == FindObjectsInactive.Include || go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>())
                .ToArray();
        }

        public static T FindFirstObjectByType<T>()
        {
            return FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();
        }

        public static T FindObjectOfType<T>()
        {
            return FindFirstObjectByType<T>();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            Engine.Call(instance, "Awake");
            Engine.Call(instance, "OnEnable");
            return instance;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool active = true;
        internal bool asset;
        internal bool destroyed;
        public string tag = "Untagged";

        /// <summary>
        /// A scene object; passing typeof(RectTransform) makes it a UI object.
        /// </summary>
        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            var transformType = componentTypes.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            transform = (Transform)Activator.CreateInstance(transformType);
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
            foreach (var type in componentTypes.Where(type => type != transformType))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            // Unity's serializer gives every UnityEvent field an empty event.
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(field => field.FieldType == typeof(UnityEvent)))
            {
                field.SetValue(component, field.GetValue(component) ?? new UnityEvent());
            }
            components.Add(component);
            Engine.Refresh(this);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            return Engine.objects.FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return gameObject.TryGetComponent(out component);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion rotation;

        public Transform parent => parentTransform;

        public Transform root => parent == null ? this : parent.root;

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            // A root object always reports 0 in this stub; Unity gives its order among the scene's
            // root objects.
            return parent == null ? 0 : parent.children.IndexOf(this);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>
        /// worldPositionStays is ignored in this stub, so localPosition is left as it was; in
        /// Unity, true adjusts the local values to keep the world pose.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            Engine.Refresh(gameObject);
        }

        public IEnumerator GetEnumerator()
        {
            return children.GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        internal bool awoken;
        internal bool enableRan;
        internal bool started;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            Engine.Step(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int resumeFrame;
        internal float resumeTime;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
