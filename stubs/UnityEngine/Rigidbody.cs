// Stands in for UnityEngine.Rigidbody and Rigidbody2D: no physics engine; only the kinematic switch.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] private bool kinematic;

        /// <summary>True when the body is moved by scripts rather than by physics.</summary>
        public bool isKinematic { get { return kinematic; } set { kinematic = value; } }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] private bool kinematic;

        public bool isKinematic { get { return kinematic; } set { kinematic = value; } }
    }
}
