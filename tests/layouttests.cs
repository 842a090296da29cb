/*
 * Checks that saving a layout also writes a .toyd file next to the .toyl, holding each building's
 * breakable settings in building order, and that loading rebuilds the buildings and marks them
 * again. The save folder is named after the loaded map with its slash dropped, as "Desert/North"
 * gives "DesertNorth", and "Simulation" is used here when no map was loaded.
 */
using System.IO;
using explodingtoysarefun;
using ToyBox;
using UnityEngine;
using Xunit;

[Collection("game")]
public sealed class layouttests
{
    public layouttests() { world.reset(); }

    static string threeprops(string save)
    {
        program.spawn("crate", Vector3.zero);
        program.spawn("crate", Vector3.one);
        program.spawn("wall", Vector3.up);
        ToyWindowHandler.SaveLayout(save);
        return Path.Combine(ToyBox.Main.SavesDirPath, "Simulation", save + ".toyl");
    }

    static string[] load(string toyl)
    {
        // Loading replaces the buildings, so marks are read from the new ones after a frame; "-"
        // stands for a building without breakableprop.
        ToyWindowHandler.LoadButtonClick(toyl);
        program.frames(1);
        string[] marks = new string[ToyBuilding.Buildings.Count];
        for (int i = 0; i < marks.Length; i++)
        {
            breakableprop m = ToyBuilding.Buildings[i].GetComponent<breakableprop>();
            marks[i] = m != null ? m.saveline() : "-";
        }
        return marks;
    }

    [Fact]
    public void settingsaresavedbesidethelayoutandcomebackwithit()
    {
        program.loadmap("Desert/North");
        ToyBuilding a = program.spawn("crate", Vector3.zero);
        program.spawn("crate", Vector3.one);
        ToyBuilding c = program.spawn("wall", Vector3.up);
        breakableprop pa = a.gameObject.AddComponent<breakableprop>();
        pa.strength = 200f;
        pa.breakstyle = 2;
        pa.piececount = 8;
        c.gameObject.AddComponent<breakableprop>().debristime = 5f;
        ToyWindowHandler.SaveLayout("mine");
        string folder = Path.Combine(ToyBox.Main.SavesDirPath, "DesertNorth");
        Assert.True(File.Exists(Path.Combine(folder, "mine.toyd")));

        // The crate saved strength 200, style 2 and piece count 8, while the wall set only debris
        // time 5. So an empty field is a value left unset.
        Assert.Equal(new[] { "1;200;2;;8", "-", "1;;0;5;" }, load(Path.Combine(folder, "mine.toyl")));
        // The load destroyed the old crate, so it compares equal to null through Unity's ==.
        Assert.True(a == null);
    }

    [Fact]
    public void oldformatisreadandamismatchedcountmarksnothing()
    {
        string toyl = threeprops("old");
        // A bare string of digits is read as one flag per building: "101" marks the first and
        // third props, with every field unset.
        File.WriteAllText(Path.ChangeExtension(toyl, ".toyd"), "101");
        Assert.Equal(new[] { "1;;0;;", "-", "1;;0;;" }, load(toyl));
        // Two entries for three buildings cannot be matched up, so no building is marked.
        File.WriteAllText(Path.ChangeExtension(toyl, ".toyd"), "v2\n1;;;;\n1;;;;\n");
        Assert.Equal(new[] { "-", "-", "-" }, load(toyl));
    }

    [Fact]
    public void newpropsstartmarkedonlywhenthesettingison()
    {
        ToyBuilding before = program.spawn("crate", Vector3.zero);
        Assert.Null(before.GetComponent<breakableprop>());
        // Turning the setting on affects only props spawned afterwards; the crate spawned before
        // stays unmarked.
        settings.newpropsstarton.Value = true;
        ToyBuilding after = program.spawn("crate", Vector3.one);
        Assert.NotNull(after.GetComponent<breakableprop>());
        Assert.Null(before.GetComponent<breakableprop>());
    }
}
