// Stand-in for the Unity engine (UnityEngine): colliders; the engine loop sends OnTriggerEnter
// when two world boxes begin to overlap.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        public Bounds bounds
        {
            get
            {
                Bounds b = LocalBox;
                Vector3 e = b.extents;
                var corners = new Vector3[8];
                for (int i = 0; i < 8; i++)
                    corners[i] = b.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                return Engine.WorldBox(transform, corners);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }
}
