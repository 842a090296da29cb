// Stand-in for Unity's meshes, renderers and physics data (UnityEngine, UnityEngine.Rendering).
// Nothing is drawn and nothing is simulated: bounds are real, and SphereCastAll really sweeps a
// sphere against the world bounds of every enabled collider.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Mesh data is kept in plain arrays that readers get back as copies. Renderer and box-collider
    /// bounds come from a local box carried through the transform's eight corners. SphereCastAll
    /// clips the sweep against each enabled collider's world box, grown by the radius, one axis at
    /// a time.
    /// </summary>
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public class Material : Object
    {
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        bool readable = true;

        public Rendering.IndexFormat indexFormat;
        public Bounds bounds;

        public bool isReadable { get { return readable; } }
        /// <summary>
        /// The getters here still return the arrays after UploadMeshData(true), unlike Unity, where
        /// a mesh that is no longer readable gives scripts no vertex data.
        /// </summary>
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } }

        public int subMeshCount
        {
            get { return subs.Count; }
            set
            {
                while (subs.Count < value) subs.Add(new int[0]);
                if (subs.Count > value) subs.RemoveRange(value, subs.Count - value);
            }
        }

        public int[] GetTriangles(int submesh) { return (int[])subs[submesh].Clone(); }
        public void SetVertices(List<Vector3> v) { verts = v.ToArray(); }
        public void SetNormals(List<Vector3> n) { norms = n.ToArray(); }
        /// <summary>
        /// The channel is ignored, so every call overwrites the one UV set, whereas Unity keeps a
        /// separate UV set for each channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> u) { uvs = u.ToArray(); }
        /// <summary>
        /// Here the bounds are left as they were and the indices go unchecked, while Unity's
        /// SetTriangles recalculates the bounds by default and refuses indices past the vertex
        /// count.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) { subs[submesh] = triangles.ToArray(); }

        // Frees the CPU copy of the mesh, as Unity does; the mesh can no longer be read.
        public void UploadMeshData(bool markNoLongerReadable) { readable = !markNoLongerReadable; }

        public void RecalculateBounds()
        {
            bounds = new Bounds(verts.Length > 0 ? verts[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in verts) bounds.Encapsulate(v);
        }

        public void RecalculateNormals()
        {
            Vector3[] sum = new Vector3[verts.Length];
            foreach (int[] tri in subs)
            {
                for (int i = 0; i + 2 < tri.Length; i += 3)
                {
                    Vector3 n = Vector3.Cross(verts[tri[i + 1]] - verts[tri[i]], verts[tri[i + 2]] - verts[tri[i]]);
                    sum[tri[i]] += n;
                    sum[tri[i + 1]] += n;
                    sum[tri[i + 2]] += n;
                }
            }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            norms = sum;
        }

        // The world box around a local box, through the transform.
        internal static Bounds toworld(Transform t, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            Bounds b = new Bounds(t.TransformPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
            }
            return b;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];

        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                return Mesh.toworld(transform, f.sharedMesh.bounds);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        public abstract Bounds bounds { get; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds { get { return Mesh.toworld(transform, new Bounds(center, size)); } }
    }

    public sealed class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool detectCollisions = true;

        public Vector3 position { get { return transform.position; } }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public sealed class Collision
    {
        readonly ContactPoint[] contacts;

        public Collider collider;
        public Rigidbody rigidbody;
        public Vector3 impulse;

        // The host's physics fills this in: the collider that was hit, the impulse and the contacts.
        public Collision(Collider collider, Vector3 impulse, params Vector3[] points)
        {
            this.collider = collider;
            this.impulse = impulse;
            rigidbody = collider.GetComponentInParent<Rigidbody>();
            contacts = new ContactPoint[points.Length];
            for (int i = 0; i < points.Length; i++) contacts[i].point = points[i];
        }

        public int contactCount { get { return contacts.Length; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
        public ContactPoint GetContact(int index) { return contacts[index]; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        public const int AllLayers = -1;

        /// <summary>
        /// Sweeps a sphere along the direction against the world bounds of every enabled collider
        /// on the mask's layers. A sweep that starts inside one gives distance 0 and point zero.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 d = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                // The sphere touches the box where its centre is inside the box grown by the radius.
                Vector3 lo = b.min - Vector3.one * radius, hi = b.max + Vector3.one * radius;
                float enter = 0f, leave = maxDistance;
                if (!slab(origin.x, d.x, lo.x, hi.x, ref enter, ref leave)
                    || !slab(origin.y, d.y, lo.y, hi.y, ref enter, ref leave)
                    || !slab(origin.z, d.z, lo.z, hi.z, ref enter, ref leave)) continue;
                RaycastHit h = new RaycastHit();
                h.collider = c;
                h.distance = enter;
                h.point = enter > 0f ? b.ClosestPoint(origin + d * enter) : Vector3.zero;
                hits.Add(h);
            }
            return hits.ToArray();
        }

        static bool slab(float o, float d, float lo, float hi, ref float enter, ref float leave)
        {
            if (System.Math.Abs(d) < 1e-8f) return o >= lo && o <= hi;
            float a = (lo - o) / d, b = (hi - o) / d;
            if (a > b) { float t = a; a = b; b = t; }
            if (a > enter) enter = a;
            if (b < leave) leave = b;
            return enter <= leave;
        }
    }
}
