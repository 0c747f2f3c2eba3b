// Stands in for UnityEngine.Canvas and CanvasGroup (UI containers; nothing is drawn).
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private Camera cam;

        public Camera worldCamera { get { return cam; } set { cam = value; } }

        /// <summary>The screen area the canvas covers, in pixels.</summary>
        public Rect pixelRect
        {
            get { return cam != null ? new Rect(0f, 0f, cam.pixelWidth, cam.pixelHeight) : new Rect(0f, 0f, Screen.width, Screen.height); }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float groupAlpha = 1f;

        /// <summary>Opacity of everything under the group, clamped to 0..1.</summary>
        public float alpha
        {
            get { return groupAlpha; }
            set { groupAlpha = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }
    }
}
