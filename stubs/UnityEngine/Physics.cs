// Stand-in for the Unity engine (UnityEngine): colliders; the engine loop sends OnTriggerEnter
// when two world boxes begin to overlap.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        // The world box: the local box through the transform, grown to be axis-aligned.
        internal Bounds bounds
        {
            get
            {
                Bounds b = LocalBox;
                Vector3 e = Vector3.Scale(b.extents, transform.lossyScale);
                Quaternion r = transform.rotation;
                Vector3 x = r * new Vector3(e.x, 0f, 0f), y = r * new Vector3(0f, e.y, 0f), z = r * new Vector3(0f, 0f, e.z);
                Vector3 size = new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                    Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z)) * 2f;
                return new Bounds(transform.TransformPoint(b.center), size);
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
