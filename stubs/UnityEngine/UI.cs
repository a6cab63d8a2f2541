// Stand-in for Unity's UI (UnityEngine.UI, Canvas, CanvasGroup, RectOffset, UnityEvent, the pointer handlers of
// UnityEngine.EventSystems): the components keep their values and nothing is laid out or drawn; a Button keeps its
// onClick listeners, which can be invoked; no event system sends pointer events: whoever plays the engine calls the handlers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public static int ForceUpdates { get; private set; }
        public static void ForceUpdateCanvases() => ForceUpdates++;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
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
        public Font font;
        public int fontSize = 14;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition = 1;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
    }
}
