// Part of the stand-in for the Unity engine: UI components (UnityEngine.UI), CanvasGroup and RectTransformUtility (values only, nothing is drawn).
using UnityEngine.UI;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : new Vector2(worldPoint.x, worldPoint.y);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Button : Behaviour
    {
    }

    public class Slider : Behaviour
    {
        private float _value;

        /// <summary>
        /// This always clamps to 0..1, unlike Unity, which clamps to minValue and maxValue.
        /// </summary>
        public float value
        {
            get => _value;
            set => _value = Mathf.Clamp01(value);
        }
    }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }
}
