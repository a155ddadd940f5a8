// Stand-in for the game engine's UI package (UnityEngine.UI, UnityEngine.Events): images, sliders
// and buttons hold their values; nothing is drawn. The host clicks a button through onClick.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Slider : Behaviour
    {
        private float m_Value;

        /// <summary>Kept within the slider's range, 0 to 1.</summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp(value, 0, 1); }
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        [System.NonSerialized] public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}
