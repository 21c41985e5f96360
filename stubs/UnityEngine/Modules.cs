// Stand-in for the Unity engine's modules that src/ uses: UI, EventSystems, Events, InputSystem,
// Rendering and TextMeshPro.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class RawImage : Behaviour
    {
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new();
    }
}

namespace UnityEngine.UIElements
{
    // Named by a using directive in src/ and nothing more.
    internal class Placeholder
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        /// <summary>
        /// An exception in one listener is logged and the others still run, as in Unity.
        /// </summary>
        public void Invoke()
        {
            foreach (var listener in listeners.ToList())
            {
                try
                {
                    listener();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public GameObject pointerDrag;
        public Vector2 delta;
    }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        /// <summary>
        /// Always a keyboard in this stub; in Unity, Keyboard.current is null when no keyboard is
        /// present.
        /// </summary>
        public static Keyboard current = new();
        public KeyControl escapeKey = new();
        public KeyControl spaceKey = new();
    }

    public class KeyControl
    {
        internal int pressedFrame = -1;

        public bool wasPressedThisFrame => pressedFrame == Engine.frameCount;
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
    }

    public class ColorParameter
    {
        public Color value;
    }

    public class VolumeProfile : ScriptableObject
    {
        private readonly List<VolumeComponent> components = new();

        /// <summary>
        /// Unlike Unity, whose VolumeProfile.Add throws when the profile already holds that
        /// component type, this stub adds a second one.
        /// </summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            var component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Bloom : VolumeComponent
    {
        public ColorParameter tint = new();
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }
}
