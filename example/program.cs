// The host's part, as BepInEx and the game would do it, and no more: loads the plug-in, loads a
// map, opens ToyBox's window with a few props and runs the engine's frames, printing what the
// plug-in did.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using explodingtoysarefun;
using Landfall.TABS.GameMode;
using Landfall.TABS.GameState;
using TABS.Weapons;
using ToyBox;
using UnityEngine;
using UnityEngine.UI;

public static class program
{
    public static void Main()
    {
        start(Path.Combine(AppContext.BaseDirectory, "game"));
        ToyWindowHandler.openwindow();
        ToyBuilding crate = spawn("crate", new Vector3(0f, 0f, 5f));
        spawn("wall", new Vector3(4f, 0f, 5f));
        frames(20);
        Toggle[] rows = ToyWindowHandler.Window.GetComponentsInChildren<Toggle>(true);
        Console.WriteLine("window rows: " + rows.Length + ", second row: " + rows[1].transform.parent.name);

        ToyWindowHandler.Selected = crate.transform;
        rows[1].isOn = true;
        frames(1);
        Console.WriteLine("menu: " + string.Join(" / ", GUI.lastdrawn));

        GameStateListener.enterbattle();
        ProjectileHit arrow = new GameObject("arrow").AddComponent<ProjectileHit>();
        arrow.damage = 400f;
        RaycastHit hit = new RaycastHit();
        hit.collider = crate.GetComponent<Collider>();
        hit.point = crate.transform.position;
        arrow.Hit(hit, 1f);
        frames(1);
        Console.WriteLine("crate hit for 400: renderer on " + crate.GetComponent<Renderer>().enabled + ", pieces " + pieces().Count);

        ToyWindowHandler.SaveLayout("demo");
        string saved = Path.Combine(ToyBox.Main.SavesDirPath, "Simulation", "demo.toyd");
        Console.WriteLine("saved " + saved + ": " + File.ReadAllText(saved).Replace("\n", " / "));
        GameStateListener.enterplacement();
        frames(1);
        Console.WriteLine("placement: renderer on " + crate.GetComponent<Renderer>().enabled + ", pieces " + pieces().Count);
        enginehost.quit();
    }

    /// <summary>
    /// Loads the plug-in as BepInEx does, with its config in folder/config and ToyBox's layouts
    /// in folder/saves, then loads a map with two props to place.
    /// </summary>
    public static void start(string folder)
    {
        Paths.ConfigPath = Path.Combine(folder, "config");
        ToyBox.Main.SavesDirPath = Path.Combine(folder, "saves");
        GameObject manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<Plugin>();
        GameObject gizmo = new GameObject("Gizmo");
        UnityEngine.Object.DontDestroyOnLoad(gizmo);
        gizmo.AddComponent<RuntimeGizmos.TransformGizmo>();
        loadmap("Simulation");
        ToyWindowHandler.addprop("crate", box(new Vector3(2f, 2f, 2f), 2));
        ToyWindowHandler.addprop("wall", box(new Vector3(4f, 4f, 2f), 1));
    }

    public static void loadmap(string name)
    {
        MapAsset map = new MapAsset();
        map.MapName = name;
        TABSSceneManager.CurrentLoadedMap = map;
        enginehost.loadscene();
    }

    /// <summary>
    /// A box prop: a mesh of twelve triangles shared out over the submeshes, one material each,
    /// and a box collider of the same size.
    /// </summary>
    public static GameObject box(Vector3 size, int submeshes)
    {
        GameObject go = new GameObject("box");
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            corners[i] = new Vector3(((i & 1) - 0.5f) * size.x, (((i >> 1) & 1) - 0.5f) * size.y, (((i >> 2) & 1) - 0.5f) * size.z);
        }
        int[] faces = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        Mesh mesh = new Mesh();
        mesh.vertices = corners;
        mesh.subMeshCount = submeshes;
        Material[] materials = new Material[submeshes];
        for (int s = 0; s < submeshes; s++)
        {
            List<int> tris = new List<int>();
            for (int t = s; t < 12; t += submeshes) tris.AddRange(new[] { faces[t * 3], faces[t * 3 + 1], faces[t * 3 + 2] });
            mesh.SetTriangles(tris, s);
            materials[s] = new Material();
        }
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterials = materials;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>
    /// Spawns a prop the way the user does: picks it in ToyBox's list and clicks to place it.
    /// </summary>
    public static ToyBuilding spawn(string path, Vector3 at)
    {
        ToyWindowHandler.chosen = path;
        ToyWindowHandler.placeat = at;
        ToyWindowHandler.ButtonClick();
        return ToyBuilding.Buildings[ToyBuilding.Buildings.Count - 1];
    }

    public static void frames(int count)
    {
        for (int i = 0; i < count; i++) enginehost.frame(1f / 60f);
    }

    /// <summary>
    /// The debris pieces in the scene, oldest first.
    /// </summary>
    public static List<MeshFilter> pieces()
    {
        List<MeshFilter> found = new List<MeshFilter>();
        foreach (MeshFilter f in UnityEngine.Object.FindObjectsOfType<MeshFilter>())
        {
            if (f.sharedMesh != null && f.sharedMesh.name == "bitttt") found.Add(f);
        }
        return found;
    }
}
