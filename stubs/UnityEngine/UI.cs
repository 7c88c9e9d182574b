// Stand-in for the Unity engine's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems):
// the UI parts keep what the scripts set; EventSystem.RaycastAll finds the images under a point.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;

        /// <summary>Line count times font size; a closing newline starts no line.</summary>
        public float preferredHeight
        {
            // Unity measures this with the font's line height and wrapping, not fontSize per line.
            get
            {
                int lines = text.Split('\n').Length - (text.EndsWith("\n") ? 1 : 0);
                return text.Length == 0 ? 0 : lines * fontSize;
            }
        }
    }

    public class InputField : MonoBehaviour
    {
        string value = "";
        bool focused;
        public Text textComponent;

        public string text
        {
            get { return value; }
            set
            {
                this.value = value;
                if (textComponent != null) textComponent.text = value;
            }
        }

        public bool isFocused { get { return focused; } }
        public void Select() { focused = true; }
        public void ActivateInputField() { focused = true; }
        public void DeactivateInputField() { focused = false; }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem
    {
        /// <summary>
        /// Always gives an instance, even with no event system in the scene, where Unity gives
        /// null.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();

        /// <summary>Every Image or RawImage under the pointer, topmost (drawn last) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (GameObject go in Engine.All())
            {
                RectTransform rect = go.transform as RectTransform;
                if (rect == null || (go.GetComponent<UI.Image>() == null && go.GetComponent<UI.RawImage>() == null)) continue;
                if (RectTransformUtility.RectangleContainsScreenPoint(rect, eventData.position)) raycastResults.Insert(0, new RaycastResult { gameObject = go });
            }
        }
    }
}
