/*
 * Checks how a prop carrying breakableprop breaks. Once battle has started, a big enough hit hides
 * the prop's renderer and collider and spawns pieces cut from its mesh, either one per material or
 * at random, and entering placement brings the prop back and clears the pieces. Meshes are
 * compared as sorted lists of corner positions, so a piece matches its source even when its vertex
 * array is rebuilt. The "game" collection keeps xUnit from running these facts in parallel with
 * the other classes that share the same static settings and scene.
 */
using System.Collections.Generic;
using explodingtoysarefun;
using Landfall.TABS.GameState;
using ToyBox;
using UnityEngine;
using Xunit;

[Collection("game")]
public sealed class breaktests
{
    /// <summary>
    /// xUnit makes a new instance for every fact, so this reset runs before each one and no
    /// settings or props leak between facts.
    /// </summary>
    public breaktests() { world.reset(); }

    // Each triangle as the positions of its corners, so pieces can be matched to their source.
    static List<string> triangles(Mesh m, int from, int to)
    {
        List<string> found = new List<string>();
        Vector3[] v = m.vertices;
        for (int s = from; s < to; s++)
        {
            int[] t = m.GetTriangles(s);
            for (int i = 0; i < t.Length; i += 3) found.Add(v[t[i]] + "" + v[t[i + 1]] + v[t[i + 2]]);
        }
        found.Sort();
        return found;
    }

    static List<string> alltriangles(List<MeshFilter> pieces)
    {
        List<string> found = new List<string>();
        // Pools every submesh of every piece, so a random cut can be checked against the source as
        // a whole: equal sorted lists mean no triangle was lost or duplicated.
        foreach (MeshFilter f in pieces) found.AddRange(triangles(f.sharedMesh, 0, f.sharedMesh.subMeshCount));
        found.Sort();
        return found;
    }

    static breakableprop mark(ToyBuilding b)
    {
        return b.gameObject.AddComponent<breakableprop>();
    }

    [Fact]
    public void propbreaksbymaterialandcomesbackatplacement()
    {
        // With physics on, the restored prop must come back with a non-kinematic Rigidbody, as
        // asserted at the end.
        ToyWindowHandler.physics = true;
        ToyBuilding a = program.spawn("crate", Vector3.zero);
        // A child whose collider starts disabled checks that restoring the prop re-enables only
        // what breaking switched off.
        GameObject off = new GameObject("off");
        off.transform.SetParent(a.transform);
        off.AddComponent<BoxCollider>().enabled = false;
        breakableprop pa = mark(a);
        GameStateListener.enterbattle();
        pa.takedamage(1000f, Vector3.zero, Vector3.forward);

        Mesh source = a.GetComponent<MeshFilter>().sharedMesh;
        List<MeshFilter> pieces = program.pieces();
        // The crate's mesh has two submeshes, so the material cut gives exactly two pieces, with
        // piece s holding submesh s.
        Assert.Equal(2, pieces.Count);
        for (int s = 0; s < 2; s++)
        {
            Assert.Equal(triangles(source, s, s + 1), triangles(pieces[s].sharedMesh, 0, 1));
            // The piece's vertex count must equal the number of distinct indices in its submesh,
            // so only the vertices that submesh uses are copied.
            Assert.Equal(new HashSet<int>(source.GetTriangles(s)).Count, pieces[s].sharedMesh.vertices.Length);
        }
        Assert.False(a.GetComponent<Renderer>().enabled);
        Assert.False(a.GetComponent<Collider>().enabled);

        GameStateListener.enterplacement();
        program.frames(1);
        Assert.True(a.GetComponent<Renderer>().enabled);
        Assert.True(a.GetComponent<Collider>().enabled);
        Assert.False(a.GetComponent<Rigidbody>().isKinematic);
        Assert.False(off.GetComponent<Collider>().enabled);
        Assert.Empty(program.pieces());
    }

    [Fact]
    public void healthanddamagerules()
    {
        breakableprop wall = mark(program.spawn("wall", Vector3.zero));
        // With size health on, the wall's health is 225 at the default strength of 150; with it
        // off, health equals the strength.
        Assert.Equal(225f, wall.maxhealth(), 3);
        settings.sizehealth.Value = false;
        Assert.Equal(150f, wall.maxhealth());

        wall.strength = 25f;
        settings.weakhitignore.Value = 20f;
        GameStateListener.enterbattle();
        // Trace with strength 25 and weak-hit ignore 20: the hit of 20 is dropped, the first 21
        // leaves 4 health, and the second 21 breaks the wall.
        wall.takedamage(20f, Vector3.zero, Vector3.forward);
        wall.takedamage(21f, Vector3.zero, Vector3.forward);
        Assert.False(wall.isbroken);
        wall.takedamage(21f, Vector3.zero, Vector3.forward);
        Assert.True(wall.isbroken);

        breakableprop doubled = mark(program.spawn("wall", Vector3.one));
        doubled.strength = 25f;
        settings.damagemult.Value = 2f;
        // Weak-hit ignore is still 20 here, yet a hit of 13 breaks this 25-strength wall. So the
        // multiplier is applied first: 13 × 2 = 26 clears both the threshold and the health.
        doubled.takedamage(13f, Vector3.zero, Vector3.forward);
        Assert.True(doubled.isbroken);

        settings.pathfindingpropsbreak.Value = false;
        ToyBuilding maplayer = program.spawn("wall", Vector3.up);
        // With the pathfinding option off, a prop flagged as map layer stays whole even under a
        // hit of 1000.
        maplayer.IsMapLayer = true;
        mark(maplayer).takedamage(1000f, Vector3.zero, Vector3.forward);
        Assert.False(maplayer.GetComponent<breakableprop>().isbroken);

        GameObject glass = program.box(Vector3.one, 2);
        // Marking the mesh no longer readable leaves nothing to cut: the prop is still hidden, but
        // the piece count does not change.
        glass.GetComponent<MeshFilter>().sharedMesh.UploadMeshData(true);
        ToyWindowHandler.addprop("glass", glass);
        ToyBuilding g = program.spawn("glass", Vector3.zero);
        int before = program.pieces().Count;
        mark(g).takedamage(1000f, Vector3.zero, Vector3.forward);
        Assert.False(g.GetComponent<Renderer>().enabled);
        Assert.Equal(before, program.pieces().Count);
    }

    [Fact]
    public void randomandsinglematerialpropsarecutintosharedpieces()
    {
        settings.breakstyle.Value = "Random";
        settings.randompieces.Value = 6;
        ToyBuilding crate = program.spawn("crate", Vector3.zero);
        GameStateListener.enterbattle();
        mark(crate).takedamage(1000f, Vector3.zero, Vector3.forward);
        Mesh source = crate.GetComponent<MeshFilter>().sharedMesh;
        // The random cut makes at most randompieces pieces, and together they hold exactly the
        // triangles of both crate submeshes.
        Assert.InRange(program.pieces().Count, 1, 6);
        Assert.Equal(triangles(source, 0, 2), alltriangles(program.pieces()));

        // Entering placement restores the crate and clears its pieces, so the counts below cover
        // only the wall.
        GameStateListener.enterplacement();
        program.frames(1);
        ToyBuilding wall = program.spawn("wall", Vector3.zero);
        breakableprop pw = mark(wall);
        // Per-prop fields override the global style and piece count. The wall has a single
        // submesh, yet it still ends up in one to four pieces covering all its triangles.
        pw.breakstyle = 1;
        pw.piececount = 4;
        GameStateListener.enterbattle();
        pw.takedamage(1000f, Vector3.zero, Vector3.forward);
        Assert.InRange(program.pieces().Count, 1, 4);
        Assert.Equal(triangles(wall.GetComponent<MeshFilter>().sharedMesh, 0, 1), alltriangles(program.pieces()));
    }

    [Fact]
    public void debrisshrinksgoesandkeepstothelimit()
    {
        breakableprop pa = mark(program.spawn("crate", Vector3.zero));
        // With a debris time of 1, a piece is about half its scale at frame 90. By frame 130 it is
        // gone along with its generated mesh, which then compares equal to null through Unity's ==
        // once destroyed.
        pa.debristime = 1f;
        GameStateListener.enterbattle();
        pa.takedamage(1000f, Vector3.zero, Vector3.forward);
        program.frames(90);
        Assert.InRange(program.pieces()[0].transform.localScale.x, 0.4f, 0.6f);
        Mesh made = program.pieces()[0].sharedMesh;
        program.frames(40);
        Assert.Empty(program.pieces());
        Assert.True(made == null);

        // With a limit of 3 and two crates giving two pieces each, one piece of the first crate is
        // dropped, leaving x positions 0, 10 and 10.
        settings.debrislimit.Value = 3;
        mark(program.spawn("crate", Vector3.zero)).takedamage(1000f, Vector3.zero, Vector3.forward);
        mark(program.spawn("crate", new Vector3(10f, 0f, 0f))).takedamage(1000f, Vector3.zero, Vector3.forward);
        program.frames(1);
        List<MeshFilter> left = program.pieces();
        Assert.Equal(3, left.Count);
        Assert.Equal(new[] { 0f, 10f, 10f }, new[] { left[0].transform.position.x, left[1].transform.position.x, left[2].transform.position.x });

        // A piece moved far below the scene is removed on the next frame, regardless of its debris
        // time.
        left[0].transform.position = new Vector3(0f, -400f, 0f);
        program.frames(1);
        Assert.Equal(2, program.pieces().Count);
    }
}
