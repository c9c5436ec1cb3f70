// Stands in for Unity's Ray, RaycastHit, Collider and BoxCollider: ray tests against boxes in their own (rotated, scaled) space.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    /// <summary>
    /// Only point, distance and collider are filled in this stub, whereas Unity's hit also reports
    /// the surface normal.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// In this stub a collider other than a BoxCollider never reports a hit, whereas Unity
        /// tests the ray against every collider shape.
        /// </summary>
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }

        internal static Vector3 ToWorld(Transform t, Vector3 p)
        {
            for (; t != null; t = t.parent)
            {
                var s = t.localScale;
                p = t.localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z) + t.localPosition;
            }
            return p;
        }

        internal static Vector3 ToLocal(Transform t, Vector3 p)
        {
            if (t.parent != null) p = ToLocal(t.parent, p);
            p = Quaternion.Inverse(t.localRotation) * (p - t.localPosition);
            var s = t.localScale;
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        /// <summary>The world-space box around the collider's eight corners.</summary>
        public Bounds bounds
        {
            get
            {
                var result = new Bounds(ToWorld(transform, center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    result.Encapsulate(ToWorld(transform, center + new Vector3(corner.x * size.x, corner.y * size.y, corner.z * size.z)));
                }
                return result;
            }
        }

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            // In the box's space the ray keeps its parameter, so distances stay world distances.
            Vector3 o = ToLocal(transform, ray.origin) - center, d = ToLocal(transform, ray.origin + ray.direction) - center - o;
            float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z }, half = { Math.Abs(size.x) / 2, Math.Abs(size.y) / 2, Math.Abs(size.z) / 2 };
            float near = 0f, far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (float.IsNaN(origin[i]) || float.IsNaN(dir[i]) || float.IsInfinity(origin[i])) return false;
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (Math.Abs(origin[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - origin[i]) / dir[i], t2 = (half[i] - origin[i]) / dir[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            hitInfo = new RaycastHit { point = ray.GetPoint(near), distance = near, collider = this };
            return true;
        }
    }
}
