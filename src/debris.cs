using System.Collections.Generic;
using BepInEx.Logging;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Player;
using UnityEngine;

namespace explodingtoysarefun
{

    /// <summary>
    /// Mesh data copied out once per renderer, so slicing works on plain arrays.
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
    /// One debris piece: its source mesh and, for each submesh index, a flat index list with three
    /// entries per triangle.
    /// </summary>
    sealed class piecejob
    {
        public meshdata source;
        public Dictionary<int, List<int>> triangles = new Dictionary<int, List<int>>();
    }

    static class debrisspawner
    {
        /// <summary>
        /// All debris from every prop, oldest first, used to enforce the debris limit.
        /// </summary>
        private static readonly Queue<GameObject> alldebris = new Queue<GameObject>();

        /// <summary>
        /// Only enabled MeshRenderers with a readable shared mesh are used, since vertex data
        /// cannot be read otherwise. If none qualify, nothing spawns.
        /// </summary>
        public static void shatter(Transform whoo, Vector3 wheretttt, Vector3 whicwayy, List<GameObject> ouutbitzz, breakmode stylee, int bitcountt, float bittimeee)
        {
            List<meshdata> shatteree = new List<meshdata>();
            MeshRenderer[] ridddd = whoo.GetComponentsInChildren<MeshRenderer>();
            for (int iii = 0; iii < ridddd.Length; iii++)
            {
                if (ridddd[iii] == null || !ridddd[iii].enabled)
                {
                    continue;
                }
                MeshFilter meshyyy = ridddd[iii].GetComponent<MeshFilter>();
                if (meshyyy == null || meshyyy.sharedMesh == null || !meshyyy.sharedMesh.isReadable)
                {
                    continue;
                }
                Mesh tooonee = meshyyy.sharedMesh;
                meshdata thisoneee = new meshdata();
                thisoneee.transform = ridddd[iii].transform;
                thisoneee.mesh = tooonee;
                thisoneee.materials = ridddd[iii].sharedMaterials;
                thisoneee.vertices = tooonee.vertices;
                thisoneee.normals = tooonee.normals;
                thisoneee.uvs = tooonee.uv;
                thisoneee.triangles = new int[tooonee.subMeshCount][];
                for (int jjj = 0; jjj < tooonee.subMeshCount; jjj++)
                {
                    thisoneee.triangles[jjj] = tooonee.GetTriangles(jjj);
                }
                shatteree.Add(thisoneee);
            }
            if (shatteree.Count == 0)
            {
                return;
            }
            List<piecejob> joobzzz = new List<piecejob>();
            // By material, each submesh with at least one triangle becomes its own piece, across
            // all renderers.
            if (stylee == breakmode.bymaterial)
            {
                for (int iii = 0; iii < shatteree.Count; iii++)
                {
                    for (int jjj = 0; jjj < shatteree[iii].triangles.Length; jjj++)
                    {
                        if (shatteree[iii].triangles[jjj].Length < 3)
                        {
                            continue;
                        }
                        piecejob jobbb = new piecejob();
                        jobbb.source = shatteree[iii];
                        jobbb.triangles[jjj] = new List<int>(shatteree[iii].triangles[jjj]);
                        joobzzz.Add(jobbb);
                    }
                }
            }
            // Fewer than two pieces, or the Random style, switches to random chopping. Triangles
            // are counted over all meshes so each mesh gets its share of the pieces.
            if (joobzzz.Count < 2) //no seaparate material things doen split random
            {
                joobzzz.Clear();
                int totalltri = 0;
                for (int iii = 0; iii < shatteree.Count; iii++)
                {
                    for (int jjj = 0; jjj < shatteree[iii].triangles.Length; jjj++)
                    {
                        totalltri += shatteree[iii].triangles[jjj].Length / 3;
                    }
                }
                for (int iii = 0; iii < shatteree.Count; iii++)
                {
                    cutrandomly(shatteree[iii], totalltri, joobzzz, bitcountt);
                }
            }
            for (int iii = 0; iii < joobzzz.Count; iii++)
            {
                GameObject toonerrr = buildpiece(joobzzz[iii], wheretttt, whicwayy, bittimeee);
                if (toonerrr == null) 
                {
                    continue; 
                }
                ouutbitzz.Add(toonerrr);
                alldebris.Enqueue(toonerrr);
            }
            // The oldest debris is destroyed first until the queue is within the limit.
            while (alldebris.Count > Mathf.Max(settings.debrislimit.Value, 1) )
            {
                GameObject dumbbb = alldebris.Dequeue();
                if (dumbbb != null)
                {
                    UnityEngine.Object.Destroy(dumbbb);
                }
            }
        }

        /// <summary>
        /// Picks random triangle centres as seeds and gives each triangle to the nearest one. Share
        /// example: 12 pieces with 300 of 1200 total triangles gives round(12 × 300 / 1200) = 3,
        /// clamped to 1 up to this mesh's triangle count. Seeds can repeat; on a tie the lower
        /// index wins, so a duplicate stays empty and is dropped.
        /// </summary>
        private static void cutrandomly(meshdata source, int totalltri, List<piecejob> joobzzz, int bitcountt)
        {
            List<int> matidzz = new List<int>();
            List<int> asss = new List<int>();
            List<int> bss = new List<int>();
            List<int> css = new List<int>();
            List<Vector3> centorrzz = new List<Vector3>();
            for (int iii = 0; iii < source.triangles.Length; iii++)
            {
                int[] tissz = source.triangles[iii];
                // The +2 check skips a trailing partial triangle.
                for (int kkk = 0; kkk + 2 < tissz.Length; kkk += 3)
                {
                    matidzz.Add(iii);
                    asss.Add(tissz[kkk]);
                    bss.Add(tissz[kkk + 1]);
                    css.Add(tissz[kkk + 2]);
                    centorrzz.Add((source.vertices[tissz[kkk]] + source.vertices[tissz[kkk + 1]] + source.vertices[tissz[kkk + 2]]) / 3f);
                }
            }
            int miappp = matidzz.Count;
            if (miappp == 0)
            {
                return;
            }
            int bitamountt = Mathf.RoundToInt((float)bitcountt * miappp / Mathf.Max(totalltri, 1));
            bitamountt = Mathf.Clamp(bitamountt, 1, miappp);
            Vector3[] centrrz = new Vector3[bitamountt];
            for (int jjj = 0; jjj < bitamountt; jjj++)
            {
                centrrz[jjj] = centorrzz[Random.Range(0, miappp)];
            }
            piecejob[] bitsss = new piecejob[bitamountt];
            for (int mmm = 0; mmm < miappp; mmm++)
            {
                int coolboy = 0;
                float blehhh = float.MaxValue;
                for (int jjj = 0; jjj < bitamountt; jjj++)
                {
                    float dooist = (centorrzz[mmm] - centrrz[jjj]).sqrMagnitude;
                    if (dooist < blehhh)
                    {
                        blehhh = dooist;
                        coolboy = jjj;
                    }
                }
                if (bitsss[coolboy] == null)
                {
                    bitsss[coolboy] = new piecejob();
                    bitsss[coolboy].source = source;
                }
                List<int> trissziii;
                if (!bitsss[coolboy].triangles.TryGetValue(matidzz[mmm], out trissziii))
                {
                    trissziii = new List<int>();
                    bitsss[coolboy].triangles[matidzz[mmm]] = trissziii;
                }
                trissziii.Add(asss[mmm]);
                trissziii.Add(bss[mmm]);
                trissziii.Add(css[mmm]);
            }
            for (int jjj = 0; jjj < bitamountt; jjj++)
            {
                if (bitsss[jjj] != null)
                {
                    joobzzz.Add(bitsss[jjj]);
                }
            }
        }

        /// <summary>
        /// Copies only the vertices this piece uses. The remap is shared across submeshes, so a
        /// vertex used by two materials is stored once.
        /// </summary>
        private static GameObject buildpiece(piecejob jobbb, Vector3 wheretttt, Vector3 whicwayy, float bittimeee)
        {
            meshdata source = jobbb.source;
            if (source.transform == null)
            {
                return null;
            }
            Dictionary<int, int> vtooo = new Dictionary<int, int>();
            List<Vector3> newvertttz = new List<Vector3>();
            List<Vector3> newnormzz = new List<Vector3>();
            List<Vector2> newUvsssz = new List<Vector2>();
            // Normals and UVs are copied only when their count matches the vertices; otherwise
            // normals are recalculated and UVs stay unset.
            bool normsss = source.normals != null && source.normals.Length == source.vertices.Length;
            bool uvvsss = source.uvs != null && source.uvs.Length == source.vertices.Length;
            List<int> matidssz = new List<int>(jobbb.triangles.Keys);
            List<List<int>> newssubtri = new List<List<int>>();
            Material[] maaatzz = new Material[matidssz.Count];
            for (int iii = 0; iii < matidssz.Count; iii++)
            {
                List<int> srctriii = jobbb.triangles[matidssz[iii]];
                List<int> dstriii = new List<int>(srctriii.Count);
                for (int jjj = 0; jjj < srctriii.Count; jjj++)
                {
                    int tissueee;
                    if (!vtooo.TryGetValue(srctriii[jjj], out tissueee))
                    {
                        tissueee = newvertttz.Count;
                        vtooo[srctriii[jjj]] = tissueee;
                        newvertttz.Add(source.vertices[srctriii[jjj]]);
                        if (normsss)
                        {
                            newnormzz.Add(source.normals[srctriii[jjj]]);
                        }
                        if (uvvsss)
                        {
                            newUvsssz.Add(source.uvs[srctriii[jjj]]);
                        }
                    }
                    dstriii.Add(tissueee);
                }
                newssubtri.Add(dstriii);
                // A submesh index past the renderer's material list gets a null material.
                maaatzz[iii] = matidssz[iii] < source.materials.Length ? source.materials[matidssz[iii]] : null;
            }
            // Fewer than three vertices cannot form a triangle, so no piece is made.
            if (newvertttz.Count < 3)
            {
                return null;
            }
            Mesh tooonee = new Mesh();
            tooonee.name = "bitttt";
            // A 16-bit index buffer tops out at 65535 vertices, so large pieces switch to 32-bit.
            if (newvertttz.Count > 65000)
            {
                tooonee.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            tooonee.SetVertices(newvertttz);
            if (normsss)
            {
                tooonee.SetNormals(newnormzz);
            }
            if (uvvsss)
            {
                tooonee.SetUVs(0, newUvsssz);
            }
            tooonee.subMeshCount = newssubtri.Count;
            for (int iii = 0; iii < newssubtri.Count; iii++)
            {
                tooonee.SetTriangles(newssubtri[iii], iii);
            }
            if (!normsss)
            {
                tooonee.RecalculateNormals();
            }
            tooonee.RecalculateBounds();
            GameObject kidddd = new GameObject("bitttt");
            // The piece is left unparented at the source's world pose and scale, so it looks the
            // same after the prop is hidden.
            kidddd.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            kidddd.transform.localScale = source.transform.lossyScale;
            kidddd.AddComponent<MeshFilter>().sharedMesh = tooonee;
            kidddd.AddComponent<MeshRenderer>().sharedMaterials = maaatzz;
            BoxCollider bboooxx = kidddd.AddComponent<BoxCollider>();
            Vector3 scaleee = source.transform.lossyScale;
            bboooxx.center = tooonee.bounds.center;
            // Each axis is at least 0.05 world units. Dividing by scale converts that to local
            // size, and the scale floor avoids dividing by zero. For example, a flat piece at
            // scale 0.5 gets 0.1 local, which is 0.05 in the world.
            bboooxx.size = new Vector3(
                Mathf.Max(tooonee.bounds.size.x, 0.05f / Mathf.Max(Mathf.Abs(scaleee.x), 0.0001f)),
                Mathf.Max(tooonee.bounds.size.y, 0.05f / Mathf.Max(Mathf.Abs(scaleee.y), 0.0001f)),
                Mathf.Max(tooonee.bounds.size.z, 0.05f / Mathf.Max(Mathf.Abs(scaleee.z), 0.0001f)));
            Rigidbody bodddy = kidddd.AddComponent<Rigidbody>();
            // Mass is 0.8 × world box volume, clamped to 0.2–30. For example, a 3 × 3 × 3 box
            // gives 21.6, and 1 × 0.5 × 0.5 gives 0.2.
            float voooll = Mathf.Abs(bboooxx.size.x * scaleee.x * bboooxx.size.y * scaleee.y * bboooxx.size.z * scaleee.z);
            bodddy.mass = Mathf.Clamp(voooll * 0.8f, 0.2f, 30f);
            Vector3 outtwayyfrommee = source.transform.TransformPoint(tooonee.bounds.center) - wheretttt;
            // If the piece centre sits on the hit point there is no direction to normalize, so a
            // random one is used.
            if (outtwayyfrommee.sqrMagnitude < 0.0001f)
            {
                outtwayyfrommee = Random.onUnitSphere;
            }
            outtwayyfrommee.Normalize();
            // Blends away-from-hit, the hit direction and a little upward. Speed is 0.4–1.2 times
            // Debris fast, so 2.4–7.2 at the default 6.
            Vector3 funnnn = (outtwayyfrommee * 0.6f + whicwayy.normalized * 0.6f + Vector3.up * 0.3f).normalized;
            bodddy.velocity = funnnn * settings.debrisspeed.Value * Random.Range(0.4f, 1.2f);
            bodddy.angularVelocity = Random.insideUnitSphere * 4f;
            debrispiece goneee = kidddd.AddComponent<debrispiece>();
            goneee.lifetime = bittimeee;
            goneee.mesh = tooonee;
            return kidddd;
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
            float shrnikeee = (age - lifetime) / shrinktime;
            if (shrnikeee >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            transform.localScale = startscale * (1f - shrnikeee);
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
