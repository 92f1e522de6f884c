// Stand-in for Unity's UI, events, scene management and event system (UnityEngine.UI, .Events, .SceneManagement, .EventSystems) and TextMeshPro's TMP_Text: plain components holding their values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        // The calls a scene wires in (a component and its method); kept by Instantiate, pointed at the clone.
        internal List<(Object target, string method)> persistent = new List<(Object, string)>();

        public void AddPersistentListener(Object target, string method)
        {
            persistent.Add((target, method));
        }

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        /// <summary>
        /// Runs the added listeners before the scene-wired calls, whereas Unity runs the persistent
        /// calls first.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList())
            {
                call();
            }
            foreach ((Object target, string method) call in persistent.ToList())
            {
                call.target.GetType().GetMethod(call.method).Invoke(call.target, null);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : Graphic
    {
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class ToggleGroup : Behaviour
    {
        internal List<Toggle> toggles = new List<Toggle>();
    }

    // Turning a toggle on turns off the others of its group, as a scene's toggle group does.
    public class Toggle : Selectable
    {
        private ToggleGroup _group;
        private bool _isOn;

        public ToggleGroup group
        {
            get { return _group; }
            // Unlike Unity, a null group throws here, and the toggle stays listed in any group it
            // had before.
            set
            {
                _group = value;
                value.toggles.Add(this);
            }
        }

        public bool isOn
        {
            get { return _isOn; }
            // No value-changed event is raised; Unity raises onValueChanged and, in a group that
            // does not allow switch-off, keeps its last toggle on.
            set
            {
                _isOn = value;
                if (value && group != null)
                {
                    foreach (Toggle t in group.toggles.Where(t => t != this))
                    {
                        t._isOn = false;
                    }
                }
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.ActiveScene };
        }

        // As in Unity, the scene changes at the end of the frame.
        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(sceneName);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public int pixelDragThreshold = 10;
    }

    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}
