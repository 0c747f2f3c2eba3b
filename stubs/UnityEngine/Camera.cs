// Stands in for UnityEngine.Camera: nothing is drawn; Render sends OnPostRender to the camera
// object's scripts, and screen/world mapping uses a plain perspective model from the transform.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float fov = 60f;
        [SerializeField] private RenderTexture target;

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public RenderTexture targetTexture { get { return target; } set { target = value; } }

        public int pixelWidth { get { return target != null ? target.width : Screen.width; } }
        public int pixelHeight { get { return target != null ? target.height : Screen.height; } }
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        /// <summary>Renders now: the scripts on this object get OnPostRender before it returns.</summary>
        public void Render()
        {
            gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>The camera-space direction through a screen point, at depth 1.</summary>
        private Vector3 ViewDirection(Vector3 screen)
        {
            float tanHalf = (float)System.Math.Tan(fov * System.Math.PI / 360.0);
            return new Vector3((2f * screen.x / pixelWidth - 1f) * tanHalf * aspect, (2f * screen.y / pixelHeight - 1f) * tanHalf, 1f);
        }

        /// <summary>The world point at the screen point (pixels) and position.z units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * (ViewDirection(position) * position.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(transform.position, transform.rotation * ViewDirection(pos));
        }
    }
}
