// Stand-in for Unity's UI package (UnityEngine.UI) and UnityEngine.Events (Unity engine, not rebuilt).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> mCalls = new List<UnityAction>();
        public void AddListener(UnityAction call) => mCalls.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in mCalls.ToArray())
                call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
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
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        [SerializeField] Image mImage;
        public Image image { get => mImage != null ? mImage : GetComponent<Image>(); set => mImage = value; }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        public float minValue = 0f, maxValue = 1f;
        [SerializeField] float mValue;
        /// <summary>
        /// Setting value raises no event and there is no onValueChanged, unlike Unity's Slider.
        /// </summary>
        public float value { get => Mathf.Clamp(mValue, minValue, maxValue); set => mValue = Mathf.Clamp(value, minValue, maxValue); }
    }
}
