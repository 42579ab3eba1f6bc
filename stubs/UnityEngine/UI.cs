// Stand-in for Unity's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems): the components' state
// and events; Host.Click and Host.PointerDown/Up stand in for touches.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public sealed class Canvas : Behaviour
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        /// <summary>
        /// This stub always gives the whole texture's size. In Unity a sprite's rect can cover only
        /// part of its texture.
        /// </summary>
        public Rect rect { get { return texture == null ? new Rect() : new Rect(0, 0, texture.width, texture.height); } }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        void OnEnable() { current = this; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        Material m_Material;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material ?? Material.defaultMaterial; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        // Selects it in the current EventSystem, if there is one.
        public virtual void Select()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // A touch reaches it only while it is active, enabled and interactable.
        internal bool Clickable { get { return gameObject.activeInHierarchy && enabled && interactable; } }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        ToggleGroup m_Group;
        bool m_IsOn = true;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (value != null && m_IsOn && gameObject.activeInHierarchy)
                    value.NotifyToggleOn(this);
            }
        }

        // Turning one on turns the others of its group off; each change tells onValueChanged.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                // This stub tells the group even while this toggle or its group is inactive, and
                // it never refuses to turn the last toggle off. Unity's Toggle checks that both
                // are active, and it keeps a group's last toggle on when allowSwitchOff is false.
                if (value && m_Group != null)
                    m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }

        internal void Click()
        {
            if (m_IsOn && m_Group != null && !m_Group.allowSwitchOff)
                return;
            isOn = !m_IsOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        IEnumerable<Toggle> Members()
        {
            foreach (GameObject go in Runtime.Objects())
                foreach (Toggle t in go.GetComponents<Toggle>())
                    if (t.group == this && go.activeInHierarchy)
                        yield return t;
        }

        internal void NotifyToggleOn(Toggle on)
        {
            foreach (Toggle t in Members())
                if (t != on)
                    t.isOn = false;
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            var list = new List<Toggle>();
            foreach (Toggle t in Members())
                if (t.isOn)
                    list.Add(t);
            return list;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>
        /// Changing minValue or maxValue does not clamp value again here. Unity's Slider clamps it
        /// again and may raise onValueChanged.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            // Setting text raises no event here. Unity's InputField also sends onValueChanged when
            // the text changes.
            set { m_Text = value ?? ""; }
        }
    }
}
