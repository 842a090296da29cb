// Stand-in for the ToyBox prop mod, another plug-in that can't be had: a small working replacement
// that keeps the props, builds its window's rows, spawns props and writes and reads layout files
// (one prop a line: path, position, rotation, scale and map layer, tab-separated).
// Host-only members are lowercase: addprop, chosen, openwindow, closewindow.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Landfall.TABS.GameMode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ToyBox
{
    public static class Main
    {
        // The folder of saved layouts, one folder a map.
        public static string SavesDirPath = "ToyBox/Saves";
    }

    public class ToyBuilding : MonoBehaviour
    {
        /// <summary>
        /// Every live prop, in spawn order.
        /// </summary>
        public static readonly List<ToyBuilding> Buildings = new List<ToyBuilding>();

        public string path;
        public bool IsMapLayer;

        void Awake() { Buildings.Add(this); }
        void OnDestroy() { Buildings.Remove(this); }
    }

    /// <summary>
    /// The window's rows sit in one table, placed by hand (no LayoutGroup): a toggle with its label
    /// each, then the two pathfinding buttons.
    /// </summary>
    public class ToyWindow : MonoBehaviour
    {
        public static ToyWindow Instance;

        public Toggle EnablePhysics;
        public Toggle AffectPathfindingToggle;
        public Button NodesVisibilityButton;
        public Button BakePathfindingButton;

        void Awake()
        {
            Instance = this;
            Transform table = new GameObject("Table", typeof(RectTransform)).transform;
            table.SetParent(transform);
            EnablePhysics = addrow(table, "EnablePhysics", "Shove", -40f).AddComponent<Toggle>();
            EnablePhysics.onValueChanged.AddListener(delegate(bool on) { ToyWindowHandler.physics = on; });
            AffectPathfindingToggle = addrow(table, "AffectPathfinding", "Affect pathfinding", -70f).AddComponent<Toggle>();
            AffectPathfindingToggle.onValueChanged.AddListener(delegate(bool on) { ToyWindowHandler.pathfinding = on; });
            NodesVisibilityButton = addbutton(table, "Show nodes", -100f);
            BakePathfindingButton = addbutton(table, "Bake pathfinding", -130f);
        }

        // A row holds the toggle and, beside it, its label; the toggle's object is returned.
        static GameObject addrow(Transform table, string name, string label, float y)
        {
            GameObject row = new GameObject(name, typeof(RectTransform));
            row.transform.SetParent(table);
            ((RectTransform)row.transform).anchoredPosition = new Vector2(0f, y);
            GameObject box = new GameObject("Toggle", typeof(RectTransform));
            box.transform.SetParent(row.transform);
            GameObject text = new GameObject("Label", typeof(RectTransform));
            text.transform.SetParent(row.transform);
            text.AddComponent<TextMeshProUGUI>().text = label;
            return box;
        }

        static Button addbutton(Transform table, string label, float y)
        {
            GameObject b = new GameObject(label, typeof(RectTransform));
            b.transform.SetParent(table);
            ((RectTransform)b.transform).anchoredPosition = new Vector2(0f, y);
            GameObject text = new GameObject("Text", typeof(RectTransform));
            text.transform.SetParent(b.transform);
            text.AddComponent<Text>().text = label;
            return b.AddComponent<Button>();
        }
    }

    public static class ToyWindowHandler
    {
        static readonly Dictionary<string, GameObject> props = new Dictionary<string, GameObject>();

        /// <summary>
        /// The open window's object, or null.
        /// </summary>
        public static GameObject Window;
        public static Transform Selected;

        // The window's toggles: props spawned while they are on get a rigidbody (shove) or
        // affect pathfinding (map layer).
        public static bool physics;
        public static bool pathfinding;

        // Host: the prop the user picked in the list, and where they place it.
        public static string chosen;
        public static Vector3 placeat;

        // Host: a prop that can be spawned, kept off the scene as its template.
        public static void addprop(string path, GameObject template)
        {
            template.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(template);
            props[path] = template;
        }

        public static void openwindow()
        {
            Window = new GameObject("ToyWindow", typeof(RectTransform));
            Window.AddComponent<ToyWindow>();
        }

        public static void closewindow()
        {
            UnityEngine.Object.Destroy(Window);
            Window = null;
        }

        /// <summary>
        /// Spawns the chosen prop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ButtonClick()
        {
            spawn(chosen, placeat, Quaternion.identity, Vector3.one, pathfinding);
        }

        static ToyBuilding spawn(string path, Vector3 position, Quaternion rotation, Vector3 scale, bool maplayer)
        {
            GameObject template;
            if (path == null || !props.TryGetValue(path, out template)) return null;
            GameObject go = UnityEngine.Object.Instantiate(template, null);
            go.name = path;
            go.SetActive(true);
            go.transform.SetPositionAndRotation(position, rotation);
            go.transform.localScale = scale;
            if (physics && go.GetComponent<Rigidbody>() == null) go.AddComponent<Rigidbody>();
            ToyBuilding b = go.AddComponent<ToyBuilding>();
            b.path = path;
            b.IsMapLayer = maplayer;
            return b;
        }

        static string mapfolder()
        {
            string map = TABSSceneManager.CurrentLoadedMap != null ? TABSSceneManager.CurrentLoadedMap.MapName : "";
            foreach (char c in Path.GetInvalidFileNameChars()) map = map.Replace(c.ToString(), "");
            return Path.Combine(Main.SavesDirPath, map);
        }

        /// <summary>
        /// Writes every prop, in Buildings order, to the map's folder as saveName.toyl.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveLayout(string saveName)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder();
            foreach (ToyBuilding b in ToyBuilding.Buildings)
            {
                Transform t = b.transform;
                float[] n = { t.position.x, t.position.y, t.position.z, t.rotation.x, t.rotation.y, t.rotation.z, t.rotation.w, t.localScale.x, t.localScale.y, t.localScale.z };
                sb.Append(b.path);
                foreach (float f in n) sb.Append("\t" + f.ToString("R", c));
                sb.Append("\t" + (b.IsMapLayer ? "1" : "0") + "\n");
            }
            string folder = mapfolder();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, saveName + ".toyl"), sb.ToString());
        }

        /// <summary>
        /// Replaces the props with those of the layout file, in its order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadButtonClick(string path)
        {
            string[] lines = File.ReadAllLines(path);
            foreach (ToyBuilding b in ToyBuilding.Buildings.ToArray()) UnityEngine.Object.Destroy(b.gameObject);
            Selected = null;
            foreach (string line in lines)
            {
                string[] p = line.Split('\t');
                if (p.Length < 12) continue;
                float[] n = new float[10];
                for (int i = 0; i < 10; i++) n[i] = float.Parse(p[i + 1], CultureInfo.InvariantCulture);
                spawn(p[0], new Vector3(n[0], n[1], n[2]), new Quaternion(n[3], n[4], n[5], n[6]), new Vector3(n[7], n[8], n[9]), p[11] == "1");
            }
        }
    }
}
