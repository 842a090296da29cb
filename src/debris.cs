/*
 * Turns a broken prop's readable meshes into loose physics debris. shatter copies the arrays of
 * each enabled, readable mesh and groups its triangles into piece jobs. A job is either a whole
 * submesh, when breaking by material, or a cluster of triangles around a random seed, made by
 * cutrandomly. buildpiece turns each job into its own mesh with a box collider and rigidbody, and
 * launches it away from the hit point. A static queue shared by all props holds the spawned pieces
 * and destroys the oldest once the debris limit is passed; each piece's debrispiece component
 * shrinks it, removes it and frees its mesh.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Player;
using UnityEngine;

namespace explodingtoysarefun
{

    /// <summary>
    /// Arrays are read from the mesh once so that jobs can look up vertices by index. triangles
    /// holds one flat index array per submesh, indexed by submesh number.
    /// </summary>
    sealed class meshdata
    {
        public Transform transform;
        public Mesh mesh;
        public Material[] materials;
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uvs;
        public int[][] triangles;
    }

    /// <summary>
    /// One future debris piece. triangles maps a submesh number of source to a flat list of vertex
    /// indices into source's arrays, three per triangle.
    /// </summary>
    sealed class piecejob
    {
        public meshdata source;
        public Dictionary<int, List<int>> triangles = new Dictionary<int, List<int>>();
    }

    static class debrisspawner
    {
        /// <summary>
        /// Pieces from every prop go here in spawn order, so the limit in shatter removes the
        /// oldest first whichever prop made them. Entries may already be destroyed by their timer
        /// or by a prop's restore, which is why the dequeue loop checks for null.
        /// </summary>
        private static readonly Queue<GameObject> alldebris = new Queue<GameObject>();

        /// <summary>
        /// spawned collects every piece that was built so the calling prop can destroy them later;
        /// lifetime is handed on to each piece's timer.
        /// </summary>
        public static void shatter(Transform prop, Vector3 point, Vector3 direction, List<GameObject> spawned, breakmode mode, int piececount, float lifetime)
        {
            List<meshdata> meshes = new List<meshdata>();
            MeshRenderer[] renderers = prop.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                // Disabled renderers are skipped, so parts that are already hidden leave no
                // debris.
                if (renderers[i] == null || !renderers[i].enabled)
                {
                    continue;
                }
                MeshFilter filter = renderers[i].GetComponent<MeshFilter>();
                // The vertex and triangle arrays are read on the CPU, so a mesh that is not
                // readable adds no debris.
                if (filter == null || filter.sharedMesh == null || !filter.sharedMesh.isReadable)
                {
                    continue;
                }
                Mesh mesh = filter.sharedMesh;
                meshdata data = new meshdata();
                data.transform = renderers[i].transform;
                data.mesh = mesh;
                data.materials = renderers[i].sharedMaterials;
                data.vertices = mesh.vertices;
                data.normals = mesh.normals;
                data.uvs = mesh.uv;
                data.triangles = new int[mesh.subMeshCount][];
                for (int j = 0; j < mesh.subMeshCount; j++)
                {
                    data.triangles[j] = mesh.GetTriangles(j);
                }
                meshes.Add(data);
            }
            // With nothing to copy, no debris spawns; the caller still hides the prop.
            if (meshes.Count == 0)
            {
                return;
            }
            List<piecejob> jobs = new List<piecejob>();
            // One job per non-empty submesh, each keeping its full triangle list; for example, a
            // mesh with three submeshes breaks into three pieces.
            if (mode == breakmode.bymaterial)
            {
                for (int i = 0; i < meshes.Count; i++)
                {
                    for (int j = 0; j < meshes[i].triangles.Length; j++)
                    {
                        // Fewer than three indices cannot make a triangle.
                        if (meshes[i].triangles[j].Length < 3)
                        {
                            continue;
                        }
                        piecejob job = new piecejob();
                        job.source = meshes[i];
                        job.triangles[j] = new List<int>(meshes[i].triangles[j]);
                        jobs.Add(job);
                    }
                }
            }
            // Random mode reaches this branch with no jobs, and so does a material break that
            // found only one filled submesh. In both cases the prop is cut randomly instead of
            // coming off as a single intact piece.
            if (jobs.Count < 2) //no seaparate material things doen split random
            {
                jobs.Clear();
                // The total across all meshes lets cutrandomly give each mesh a share of
                // piececount in proportion to its triangles.
                int totaltriangles = 0;
                for (int i = 0; i < meshes.Count; i++)
                {
                    for (int j = 0; j < meshes[i].triangles.Length; j++)
                    {
                        totaltriangles += meshes[i].triangles[j].Length / 3;
                    }
                }
                for (int i = 0; i < meshes.Count; i++)
                {
                    cutrandomly(meshes[i], totaltriangles, jobs, piececount);
                }
            }
            // buildpiece returns null when the source transform is gone or the piece has fewer
            // than three vertices; such jobs are not tracked.
            for (int i = 0; i < jobs.Count; i++)
            {
                GameObject piece = buildpiece(jobs[i], point, direction, lifetime);
                if (piece == null) 
                {
                    continue; 
                }
                spawned.Add(piece);
                alldebris.Enqueue(piece);
            }
            // The limit is at least 1 even when configured as 0 or less. Trimming happens after
            // enqueueing, so with limit 250, 240 existing pieces and 20 new ones, the 10 oldest
            // are destroyed.
            while (alldebris.Count > Mathf.Max(settings.debrislimit.Value, 1) )
            {
                GameObject oldest = alldebris.Dequeue();
                if (oldest != null)
                {
                    UnityEngine.Object.Destroy(oldest);
                }
            }
        }

        /// <summary>
        /// Clusters triangles: random triangle centres become seeds and each triangle joins the job
        /// of its nearest seed.
        /// </summary>
        private static void cutrandomly(meshdata source, int totaltriangles, List<piecejob> jobs, int piececount)
        {
            List<int> submeshes = new List<int>();
            List<int> cornera = new List<int>();
            List<int> cornerb = new List<int>();
            List<int> cornerc = new List<int>();
            List<Vector3> centres = new List<Vector3>();
            // All submeshes are flattened into parallel lists, one entry per triangle, keeping the
            // submesh number so pieces keep their materials.
            for (int i = 0; i < source.triangles.Length; i++)
            {
                int[] tris = source.triangles[i];
                // The k + 2 bound drops any trailing indices that do not form a whole triangle.
                for (int k = 0; k + 2 < tris.Length; k += 3)
                {
                    submeshes.Add(i);
                    cornera.Add(tris[k]);
                    cornerb.Add(tris[k + 1]);
                    cornerc.Add(tris[k + 2]);
                    // The centre is in the mesh's local space, like the vertices.
                    centres.Add((source.vertices[tris[k]] + source.vertices[tris[k + 1]] + source.vertices[tris[k + 2]]) / 3f);
                }
            }
            int trianglecount = submeshes.Count;
            if (trianglecount == 0)
            {
                return;
            }
            // Example: piececount 12 and this mesh holds 300 of 1200 total triangles, so the
            // result is round(12 * 300 / 1200) = 3. Max(totaltriangles, 1) prevents a division by
            // zero.
            int meshpieces = Mathf.RoundToInt((float)piececount * trianglecount / Mathf.Max(totaltriangles, 1));
            // Every mesh gets at least one piece and never more pieces than triangles, so the real
            // total can differ from piececount.
            meshpieces = Mathf.Clamp(meshpieces, 1, trianglecount);
            Vector3[] seeds = new Vector3[meshpieces];
            for (int j = 0; j < meshpieces; j++)
            {
                // The same centre can be picked twice. Because the search below only takes a
                // strictly smaller distance, a later duplicate never wins, so its job stays null
                // and is dropped.
                seeds[j] = centres[Random.Range(0, trianglecount)];
            }
            piecejob[] meshjobs = new piecejob[meshpieces];
            for (int t = 0; t < trianglecount; t++)
            {
                int nearest = 0;
                float nearestsqr = float.MaxValue;
                for (int j = 0; j < meshpieces; j++)
                {
                    float sqr = (centres[t] - seeds[j]).sqrMagnitude;
                    if (sqr < nearestsqr)
                    {
                        nearestsqr = sqr;
                        nearest = j;
                    }
                }
                // A job is created the first time a triangle lands on its seed.
                if (meshjobs[nearest] == null)
                {
                    meshjobs[nearest] = new piecejob();
                    meshjobs[nearest].source = source;
                }
                List<int> indices;
                if (!meshjobs[nearest].triangles.TryGetValue(submeshes[t], out indices))
                {
                    indices = new List<int>();
                    meshjobs[nearest].triangles[submeshes[t]] = indices;
                }
                indices.Add(cornera[t]);
                indices.Add(cornerb[t]);
                indices.Add(cornerc[t]);
            }
            // Only seeds that won at least one triangle become jobs.
            for (int j = 0; j < meshpieces; j++)
            {
                if (meshjobs[j] != null)
                {
                    jobs.Add(meshjobs[j]);
                }
            }
        }

        /// <summary>
        /// Builds a compact mesh holding only the vertices the job uses. The mesh is placed at the
        /// source's world pose and scale, given a collider and rigidbody, and launched.
        /// </summary>
        private static GameObject buildpiece(piecejob job, Vector3 point, Vector3 direction, float lifetime)
        {
            meshdata source = job.source;
            if (source.transform == null)
            {
                return null;
            }
            // Maps a source vertex index to its new index, so each shared vertex is copied once.
            // Example: triangles (5,9,2) and (9,5,7) become vertices 5,9,2,7 at 0,1,2,3 and
            // triangles (0,1,2) and (1,0,3).
            Dictionary<int, int> remap = new Dictionary<int, int>();
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            // Normals and UVs are copied only when their arrays match the vertex count; otherwise
            // normals are recalculated and UVs are left out.
            bool copynormals = source.normals != null && source.normals.Length == source.vertices.Length;
            bool copyuvs = source.uvs != null && source.uvs.Length == source.vertices.Length;
            List<int> submeshes = new List<int>(job.triangles.Keys);
            List<List<int>> newtriangles = new List<List<int>>();
            Material[] materials = new Material[submeshes.Count];
            for (int i = 0; i < submeshes.Count; i++)
            {
                List<int> srctris = job.triangles[submeshes[i]];
                List<int> dsttris = new List<int>(srctris.Count);
                for (int j = 0; j < srctris.Count; j++)
                {
                    int index;
                    if (!remap.TryGetValue(srctris[j], out index))
                    {
                        index = vertices.Count;
                        remap[srctris[j]] = index;
                        vertices.Add(source.vertices[srctris[j]]);
                        if (copynormals)
                        {
                            normals.Add(source.normals[srctris[j]]);
                        }
                        if (copyuvs)
                        {
                            uvs.Add(source.uvs[srctris[j]]);
                        }
                    }
                    dsttris.Add(index);
                }
                newtriangles.Add(dsttris);
                // Materials follow the piece's submesh order; a submesh number past the renderer's
                // material list gets null.
                materials[i] = submeshes[i] < source.materials.Length ? source.materials[submeshes[i]] : null;
            }
            // Fewer than three distinct vertices cannot form a triangle, so shatter skips this
            // job.
            if (vertices.Count < 3)
            {
                return null;
            }
            Mesh mesh = new Mesh();
            mesh.name = "bitttt";
            // The default 16-bit index format tops out at 65535 vertices, so larger pieces switch
            // to 32-bit indices.
            if (vertices.Count > 65000)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            mesh.SetVertices(vertices);
            if (copynormals)
            {
                mesh.SetNormals(normals);
            }
            if (copyuvs)
            {
                mesh.SetUVs(0, uvs);
            }
            mesh.subMeshCount = newtriangles.Count;
            for (int i = 0; i < newtriangles.Count; i++)
            {
                mesh.SetTriangles(newtriangles[i], i);
            }
            if (!copynormals)
            {
                mesh.RecalculateNormals();
            }
            mesh.RecalculateBounds();
            GameObject piece = new GameObject("bitttt");
            // The piece has no parent, so setting its localScale to the source's lossyScale puts
            // the copied local-space vertices at the same world spot.
            piece.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            piece.transform.localScale = source.transform.lossyScale;
            piece.AddComponent<MeshFilter>().sharedMesh = mesh;
            piece.AddComponent<MeshRenderer>().sharedMaterials = materials;
            // The box is in the piece's local space, with each axis at least 0.05 world units;
            // dividing by the scale converts that to local units. Example: scale.x 0.5 gives a
            // minimum local size of 0.1. The 0.0001 floor avoids dividing by zero.
            BoxCollider box = piece.AddComponent<BoxCollider>();
            Vector3 scale = source.transform.lossyScale;
            box.center = mesh.bounds.center;
            box.size = new Vector3(
                Mathf.Max(mesh.bounds.size.x, 0.05f / Mathf.Max(Mathf.Abs(scale.x), 0.0001f)),
                Mathf.Max(mesh.bounds.size.y, 0.05f / Mathf.Max(Mathf.Abs(scale.y), 0.0001f)),
                Mathf.Max(mesh.bounds.size.z, 0.05f / Mathf.Max(Mathf.Abs(scale.z), 0.0001f)));
            Rigidbody body = piece.AddComponent<Rigidbody>();
            // World-space box volume. Mass is 0.8 per cubic unit, clamped to 0.2..30, so a 1x1x1
            // world box weighs 0.8.
            float volume = Mathf.Abs(box.size.x * scale.x * box.size.y * scale.y * box.size.z * scale.z);
            body.mass = Mathf.Clamp(volume * 0.8f, 0.2f, 30f);
            // Points from the hit to the piece's world centre; when the two coincide, a random
            // direction is used instead.
            Vector3 away = source.transform.TransformPoint(mesh.bounds.center) - point;
            if (away.sqrMagnitude < 0.0001f)
            {
                away = Random.onUnitSphere;
            }
            away.Normalize();
            // Blends outward, the hit direction and a little up. A zero direction normalizes to
            // zero and so adds nothing.
            Vector3 launch = (away * 0.6f + direction.normalized * 0.6f + Vector3.up * 0.3f).normalized;
            // With the default speed 6 this gives 2.4 to 7.2.
            body.velocity = launch * settings.debrisspeed.Value * Random.Range(0.4f, 1.2f);
            body.angularVelocity = Random.insideUnitSphere * 4f;
            // The timer also holds the runtime mesh so that the mesh is destroyed along with the
            // piece.
            debrispiece timer = piece.AddComponent<debrispiece>();
            timer.lifetime = lifetime;
            timer.mesh = mesh;
            return piece;
        }
    }

    /// <summary>
    /// After lifetime seconds the piece shrinks linearly over shrinktime seconds and is then destroyed.
    /// Falling below y = -300 destroys it at any time, even with no lifetime.
    /// </summary>
    sealed class debrispiece : MonoBehaviour
    {
        public float lifetime;
        // Made at runtime for this piece alone, so nothing else frees it.
        public Mesh mesh;
        float age;
        Vector3 startscale;
        const float shrinktime = 1f;

        void Start()
        {
            // lifetime is set right after AddComponent, before Start runs, and the original scale is
            // taken here.
            startscale = transform.localScale;
        }

        void Update()
        {
            if (transform.position.y < -300f)
            {
                Destroy(gameObject);
                return;
            }
            // With no lifetime, the piece stays until it falls, the debris limit takes it or its
            // prop is restored.
            if (lifetime <= 0f)
            {
                return;
            }
            age += Time.deltaTime;
            if (age < lifetime)
            {
                return;
            }
            // For example, with lifetime 20, at 20.25 s this is 0.25, so the scale is 75%.
            float shrunk = (age - lifetime) / shrinktime;
            if (shrunk >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // Scaling from the size captured in Start shrinks the piece linearly from full size to
            // zero.
            transform.localScale = startscale * (1f - shrunk);
        }

        /// <summary>
        /// However the piece goes (lifetime, falling, the debris limit or its prop coming back),
        /// its mesh goes with it.
        /// </summary>
        void OnDestroy()
        {
            Destroy(mesh);
        }
    }

}
