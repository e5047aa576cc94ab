// Stand-in for uGUI and TextMeshPro (UnityEngine.UI, UnityEngine.Events, TMPro): buttons, images,
// sliders, events, texts and input fields holding their state; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T>
    {
        private readonly List<UnityAction<T>> listeners = new List<UnityAction<T>>();

        public void AddListener(UnityAction<T> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T> call) => listeners.Remove(call);

        public void Invoke(T arg)
        {
            foreach (UnityAction<T> call in listeners.ToArray()) call(arg);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Slider : MonoBehaviour
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float minValue;
        public float maxValue = 1f;
        [SerializeField] private float current;

        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }

        public void SetValueWithoutNotify(float input) => current = Mathf.Clamp(input, minValue, maxValue);
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        /// <summary>
        /// Assigning text raises no event in this stub, while TextMeshPro's input field fires
        /// onValueChanged when its text is set.
        /// </summary>
        public string text = "";

        public void SetTextWithoutNotify(string input) => text = input;
    }
}
