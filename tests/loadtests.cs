/*
 * Checks what loading the plug-in leaves behind. The config file's entries, sorted so order does
 * not matter, must hold exactly these defaults. The game's weapon, explosion, layout, window and
 * gizmo methods must carry Harmony patches owned by the lanretro.toyboxdestroy ID. After another
 * map loads, there must be a single windowrow object that also carries blockedunits and propmenu.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using explodingtoysarefun;
using HarmonyLib;
using RuntimeGizmos;
using TABS.Weapons;
using ToyBox;
using UnityEngine;
using Xunit;

[Collection("game")]
public sealed class loadtests
{
    public loadtests() { world.reset(); }

    [Fact]
    public void loadingbindsdefaultsappliespatchesandkeepsonebehaviourobject()
    {
        string[] expected =
        {
            "break style = Material", "prop strength = 150", "size health = True", "Damage mult = 1",
            "Weak hit ignore = 0", "Random break size amount = 12", "Debris timee = 20", "Debris fast = 6",
            "Debris limit = 250", "Pathfinding props break = True", "New props start on = False",
            "Menu key = F5", "Units hit props = True", "Hit dist = 2.5", "Only when stuck = True", "Stuck time = 0.8",
        };
        string[] lines = File.ReadAllLines(Path.Combine(Paths.ConfigPath, "lanretro.toyboxdestroy.cfg"));
        // Only lines containing " = " count as entries, so section headers, comments and blank
        // lines are skipped.
        string[] entries = System.Array.FindAll(lines, delegate(string l) { return l.Contains(" = "); });
        System.Array.Sort(expected);
        System.Array.Sort(entries);
        Assert.Equal(expected, entries);

        MethodBase[] patched =
        {
            AccessTools.Method(typeof(ProjectileHit), "Hit"), AccessTools.Method(typeof(CollisionWeapon), "OnCollisionEnter"),
            AccessTools.Method(typeof(Explosion), "Explode"), AccessTools.Method(typeof(ToyWindowHandler), "SaveLayout"),
            AccessTools.Method(typeof(ToyWindowHandler), "LoadButtonClick"), AccessTools.Method(typeof(ToyWindowHandler), "ButtonClick"),
            AccessTools.Method(typeof(TransformGizmo), "GetTarget"),
        };
        foreach (MethodBase m in patched)
        {
            // GetPatchInfo lists the Harmony IDs that patched a method, so this fails for any
            // method the plug-in left unpatched.
            Assert.Contains("lanretro.toyboxdestroy", Harmony.GetPatchInfo(m).Owners);
        }

        program.loadmap("Elsewhere");
        windowrow[] rows = Object.FindObjectsOfType<windowrow>();
        // A further map load must not add a second behaviour object.
        Assert.Single(rows);
        Assert.NotNull(rows[0].GetComponent<blockedunits>());
        Assert.NotNull(rows[0].GetComponent<propmenu>());
    }
}
