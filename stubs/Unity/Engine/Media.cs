// Stand-in for Unity: meshes, materials, renderers, the Texture base, and Animator/AudioSource that record their calls instead of playing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        private Color32[] pixels;

        public virtual int width { get; set; }
        public virtual int height { get; set; }

        internal Color32[] Pixels => pixels != null && pixels.Length == width * height ? pixels : (pixels = new Color32[width * height]);
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This stub always returns a new Shader carrying the given name, unlike Unity, which
        /// returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string propertyName, Color value) => properties[propertyName] = value;
        public Color GetColor(string propertyName) => properties.TryGetValue(propertyName, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string propertyName, float value) => properties[propertyName] = value;
        public void SetTexture(string propertyName, Texture value) => properties[propertyName] = value;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        private int[] m_Triangles = new int[0];
        private Vector2[] m_UV = new Vector2[0];
        private Color[] m_Colors = new Color[0];

        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        // Assigning triangles checks the indices and recalculates the bounds, as Unity does.
        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                value = value ?? new int[0];
                foreach (int i in value)
                {
                    if (i < 0 || i >= m_Vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                m_Triangles = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set => m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_UV.Clone();
            set => m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set => m_Colors = value == null ? new Color[0] : (Color[])value.Clone();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Each vertex gets the normalised sum of the (area-weighted) normals of the triangles that use it.
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
            {
                int a = m_Triangles[t], b = m_Triangles[t + 1], c = m_Triangles[t + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                sums[a] += n;
                sums[b] += n;
                sums[c] += n;
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            m_Normals = sums;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        /// <summary>
        /// mesh and sharedMesh share one field here, unlike Unity, where reading mesh first makes a
        /// copy of the shared mesh for this filter. Here edits through mesh reach every user of
        /// that Mesh.
        /// </summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = value == null ? new Material[0] : new[] { value };
        }

        public Material material
        {
            get
            {
                // This stub hands out the shared material itself and creates a shaderless one when
                // there is none, unlike Unity, which copies the shared material for this renderer.
                // The materials property likewise returns the same Material objects, only in a new
                // array.
                if (sharedMaterial == null) sharedMaterial = new Material(null);
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        // The world-space box around the mesh of this object's MeshFilter.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 e = local.extents;
                    Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class AudioSource : Behaviour
    {

        // How often Play was called; the stand-in makes no sound.
        public int PlayCount { get; private set; }

        public void Play() => PlayCount++;
    }

    public class Animator : Behaviour
    {
        // The calls made, e.g. "SetTrigger Play", "SetBool Open True", "Play Idle"; the stand-in animates nothing.
        public List<string> Calls { get; } = new List<string>();

        public void SetTrigger(string name) => Calls.Add("SetTrigger " + name);
        public void SetBool(string name, bool value) => Calls.Add("SetBool " + name + " " + value);
        public void Play(string stateName) => Calls.Add("Play " + stateName);
    }
}
