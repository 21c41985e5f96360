// Stand-in for the Unity engine: the player loop on simulated time, lifecycle messages,
// coroutines, deferred Destroy and a text render of the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float next;
            public float rate;
        }

        internal static readonly List<GameObject> objects = new();
        internal static readonly List<GameObject> destroyQueue = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<Invocation> invokes = new();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        internal static bool loading;
        public static int frameCount { get; private set; }
        public static bool quit { get; internal set; }

        /// <summary>
        /// Builds a scene with no messages sent, then wakes every object active in it, as Unity
        /// loads a scene before it wakes it.
        /// </summary>
        public static void Load(Action build)
        {
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            Time.time = 0;
            quit = false;
            loading = true;
            build();
            loading = false;
            foreach (var root in objects.Where(go => go.transform.parent == null).ToList())
            {
                Refresh(root);
            }
        }

        /// <summary>
        /// Turns an object and its children into an asset (a prefab): never found, woken or updated.
        /// </summary>
        public static void MakeAsset(GameObject gameObject)
        {
            gameObject.asset = true;
            objects.Remove(gameObject);
            foreach (Transform child in gameObject.transform)
            {
                MakeAsset(child.gameObject);
            }
        }

        public static void Press(KeyControl key)
        {
            key.pressedFrame = frameCount + 1;
        }

        internal static object Call(object target, string message)
        {
            var key = (target.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                method = methods[key] = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            }
            try
            {
                return method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Sends Awake, OnEnable and OnDisable wherever an object's state in the hierarchy changed.
        /// </summary>
        internal static void Refresh(GameObject gameObject)
        {
            if (loading || gameObject.asset)
                return;
            var active = gameObject.activeInHierarchy;
            foreach (var behaviour in gameObject.components.OfType<Behaviour>().ToList())
            {
                if (active && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
                var enable = behaviour.enabled && gameObject.activeInHierarchy;
                if (enable && !behaviour.enableRan)
                {
                    behaviour.enableRan = true;
                    Call(behaviour, "OnEnable");
                }
                else if (!enable && behaviour.enableRan)
                {
                    behaviour.enableRan = false;
                    Call(behaviour, "OnDisable");
                    // Coroutines stop here whenever OnDisable is sent, even when only the
                    // behaviour was disabled. Unity keeps a disabled MonoBehaviour's coroutines
                    // running and stops them only when its GameObject is deactivated or destroyed.
                    StopCoroutines(behaviour);
                }
            }
            foreach (var child in gameObject.transform.children.ToList())
            {
                Refresh(child.gameObject);
            }
        }

        internal static void StopCoroutines(Behaviour owner)
        {
            foreach (var coroutine in coroutines.Where(c => c.owner == owner))
            {
                coroutine.done = true;
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            try
            {
                coroutine.done |= !coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                coroutine.done = true;
            }
            coroutine.resumeFrame = frameCount + 1;
            coroutine.resumeTime = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        /// <summary>
        /// One frame: Start where due, FixedUpdate, Update, invokes, coroutines, audio, then the
        /// destroys of this frame.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            Time.time += Time.deltaTime;
            // A snapshot, filtered as it is walked, so a behaviour disabled by an earlier one is skipped.
            var behaviours = objects.SelectMany(go => go.components.OfType<Behaviour>()).ToList();
            foreach (var behaviour in behaviours.Where(b => b.enableRan && !b.started))
            {
                behaviour.started = true;
                if (Call(behaviour, "Start") is IEnumerator routine)
                {
                    ((MonoBehaviour)behaviour).StartCoroutine(routine);
                }
            }
            // Each message runs once a frame here, unlike Unity, where FixedUpdate follows its own
            // fixed timestep and can run zero or several times in one frame.
            foreach (var message in new[] { "FixedUpdate", "Update" })
            {
                foreach (var behaviour in behaviours.Where(b => b.enableRan && b.started))
                {
                    Call(behaviour, message);
                }
            }
            foreach (var invocation in invokes.Where(i => Time.time >= i.next && !i.owner.gameObject.destroyed).ToList())
            {
                invocation.next += invocation.rate;
                Call(invocation.owner, invocation.method);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutine.done && frameCount >= coroutine.resumeFrame && Time.time >= coroutine.resumeTime - 0.0001f)
                {
                    Step(coroutine);
                }
            }
            foreach (var source in Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                source.Advance(Time.deltaTime);
            }
            foreach (var gameObject in destroyQueue.ToList())
            {
                gameObject.destroyed = true;
                Refresh(gameObject);
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                // A destroyed object, like an asset, is never found, woken or updated again.
                MakeAsset(gameObject);
            }
            destroyQueue.Clear();
        }

        /// <summary>
        /// The screen as text: every object active in the hierarchy, indented under its parent,
        /// with the visible state of its components.
        /// </summary>
        public static string Render()
        {
            var text = new StringBuilder();
            foreach (var root in objects.Where(go => go.transform.parent == null))
            {
                Render(root, 0, text);
            }
            return text.ToString();
        }

        private static void Render(GameObject gameObject, int depth, StringBuilder text)
        {
            if (!gameObject.activeInHierarchy)
                return;
            text.Append(new string(' ', depth * 2)).Append(gameObject.name);
            foreach (var component in gameObject.components)
            {
                text.Append(component switch
                {
                    TMP_Text label => $" \"{label.text.Replace("\n", " ")}\"",
                    Image image => $" [{image.sprite?.name ?? "image"} {(image.enabled ? "on" : "off")}]",
                    RawImage image => $" [color {image.color}]",
                    SpriteRenderer renderer => $" [size {renderer.size} color {renderer.color}]",
                    Volume volume when volume.profile.TryGet(out Bloom bloom) => $" [bloom tint {bloom.tint.value}]",
                    AudioSource source => $" [{source.clip?.name} {source.time:0.00}s volume {source.volume:0.00} {(source.isPlaying ? "playing" : "stopped")}]",
                    Transform transform when transform.rotation.eulerAngles.y != 0 => $" [yaw {transform.rotation.eulerAngles.y:0.0}]",
                    _ => ""
                });
            }
            text.AppendLine();
            foreach (Transform child in gameObject.transform)
            {
                Render(child.gameObject, depth + 1, text);
            }
        }
    }
}
