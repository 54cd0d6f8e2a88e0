// Stand-in for the game engine's UI packages: UnityEngine.UI (Button, Slider, Text),
// UnityEngine.Events (UnityEvent) and TextMeshPro (TMPro). Nothing is drawn; they hold state.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // Listeners set in the editor: serialized with the button, so Instantiate copies them.
        [SerializeField] Object[] persistentTargets = new Object[0];
        [SerializeField] string[] persistentMethods = new string[0];

        public void AddPersistentListener(Object target, string method)
        {
            persistentTargets = [.. persistentTargets, target];
            persistentMethods = [.. persistentMethods, method];
        }

        /// <summary>
        /// Persistent listeners join onClick only when Awake runs, while in Unity the event calls
        /// them itself with no Awake needed.
        /// </summary>
        void Awake()
        {
            for (int i = 0; i < persistentTargets.Length; i++)
            {
                Object target = persistentTargets[i];
                string method = persistentMethods[i];
                onClick.AddListener(() => target.GetType().GetMethod(method).Invoke(target, null));
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text;
    }
}
