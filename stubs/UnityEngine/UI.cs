// Stand-in for Unity's UI module (UnityEngine.UI): the controls hold their state and fire their events,
// and nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.black;
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.black;
    }

    public class Button : MonoBehaviour
    {
        public Image image;
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : MonoBehaviour
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float _value;

        /// <summary>Setting a different value invokes onValueChanged; setting the same value does not.</summary>
        public float value
        {
            get => _value;
            set { if (_value != value) { _value = value; onValueChanged.Invoke(value); } }
        }
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        public bool isFocused { get; private set; }

        public void Select() { ActivateInputField(); }

        public void ActivateInputField() { isFocused = true; }

        public void DeactivateInputField()
        {
            isFocused = false;
            onEndEdit.Invoke(text);
        }
    }
}
