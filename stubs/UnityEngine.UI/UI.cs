// Stand-in for Unity's UnityEngine.UI components (Text, Image, Button, ScrollRect, ...): values only, nothing is drawn or laid out.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// <summary>The target graphic; unset, the Image on this object (what the editor sets when the component is added).</summary>
        public Image image { get => targetGraphic != null ? targetGraphic as Image : GetComponent<Image>(); set => targetGraphic = value; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public float verticalNormalizedPosition = 1f;
    }
}
