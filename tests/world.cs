// The shared game for every test: the plug-in is loaded once per run, as the example loads it,
// since Plugin.Awake patches each time it runs. The engine's state is static, so tests run one at
// a time and each starts on a fresh map with fresh settings.
using System.IO;
using BepInEx.Configuration;
using explodingtoysarefun;
using Landfall.TABS.GameState;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class world
{
    public static readonly string folder = Path.Combine(Path.GetTempPath(), "plugin-tests-" + System.Guid.NewGuid().ToString("N"));
    static int runs;

    public world()
    {
        program.start(folder);
    }

    /// <summary>
    /// Back to placement on a fresh map, with every setting at its default in a new config file.
    /// </summary>
    public static void reset()
    {
        GameStateListener.enterplacement();
        GUI.FocusControl("");
        ToyBox.ToyWindowHandler.physics = false;
        ToyBox.ToyWindowHandler.pathfinding = false;
        program.loadmap("Simulation");
        program.frames(1);
        ConfigFile fresh = new ConfigFile(Path.Combine(folder, "config", "run" + (++runs) + ".cfg"), true);
        settings.bind(fresh);
        fresh.SaveOnConfigSet = false;
    }
}

[CollectionDefinition("game")]
public sealed class gamecollection : ICollectionFixture<world>
{
}
