// Stand-in for the Unity engine (UnityEngine): renderers, meshes, materials, textures and cameras
// (nothing is drawn; the values are kept for the scripts).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        private Material material_;
        [NoCopy] private bool ownMaterial;

        public Material sharedMaterial
        {
            get { return material_; }
            set { material_ = value; ownMaterial = false; }
        }
        public Material material
        {
            get
            {
                if (!ownMaterial && material_ != null) material_ = new Material(material_);
                ownMaterial = true;
                return material_;
            }
            set { material_ = value; ownMaterial = true; }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter == null ? null : filter.mesh;
                if (mesh == null || mesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                return Engine.WorldBox(transform, mesh.vertices);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.white; }
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out float f) ? f : 0f; }
        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public void SetVector(string propertyName, Vector4 vector) { vectors[propertyName] = vector; }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (GameObject g in Engine.objects)
                    if (g.tag == "MainCamera" && g.InScene && g.activeInHierarchy)
                        foreach (Component c in g.components)
                            if (c is Camera cam && cam.enabled && !cam.destroyed) return cam;
                return null;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // Orthographic cameras only: the screen point's place on the camera's view plane, at z.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float x = (position.x / pixelWidth * 2f - 1f) * orthographicSize * aspect;
            float y = (position.y / pixelHeight * 2f - 1f) * orthographicSize;
            return transform.position + transform.rotation * new Vector3(x, y, position.z);
        }
    }
}
