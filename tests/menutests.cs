/*
 * Drives the prop menu drawn with Unity's immediate-mode GUI. Typing into a named field, clicking
 * a labelled control and pressing the mouse take effect only after the frames each helper runs.
 * The facts check when the menu shows, how its buttons and text boxes change breakableprop fields
 * and the global settings, that typing blocks game input, and that clicks on the menu never reach
 * the selection gizmo.
 */
using System.IO;
using BepInEx.Configuration;
using explodingtoysarefun;
using RuntimeGizmos;
using ToyBox;
using UnityEngine;
using Xunit;

[Collection("game")]
public sealed class menutests
{
    public menutests() { world.reset(); }

    static void type(string control, string text)
    {
        GUI.typeinto(control, text);
        program.frames(1);
    }

    static void click(string text)
    {
        GUI.clickcontrol(text);
        program.frames(2);
    }

    static void clickoutside()
    {
        // Presses five pixels above and to the left of the last window, which is outside it, to
        // end any typing.
        GUI.pressmouse(new Vector2(GUI.lastwindow.x - 5f, GUI.lastwindow.y - 5f));
        program.frames(2);
    }

    [Fact]
    public void menushowswithwindowandeditsselectedprop()
    {
        ToyBuilding a = program.spawn("crate", Vector3.zero);
        ToyBuilding b = program.spawn("crate", Vector3.one);
        ToyBuilding c = program.spawn("wall", Vector3.up);
        program.frames(1);
        // Props alone do not bring the menu up; it also needs the toy window open and a prop
        // selected.
        Assert.Empty(GUI.lastdrawn);
        ToyWindowHandler.openwindow();
        ToyWindowHandler.Selected = a.transform;
        program.frames(1);
        Assert.Contains("toggle Enable prop destruct False", GUI.lastdrawn);
        // F5 is the default menu key: the first press hides the menu and the second shows it
        // again.
        Input.presskey(KeyCode.F5);
        program.frames(2);
        Assert.Empty(GUI.lastdrawn);
        Input.presskey(KeyCode.F5);
        program.frames(2);

        click("Enable prop destruct");
        breakableprop pa = a.GetComponent<breakableprop>();
        type("tbd_pstr", "200");
        click("Random");
        // Copy to same reaches the other crate but not the wall, so it matches props of the same
        // kind.
        click("Copy to same");
        Assert.Equal(200f, pa.strength);
        Assert.Equal(2, pa.breakstyle);
        Assert.Equal(200f, b.GetComponent<breakableprop>().strength);
        Assert.Equal(2, b.GetComponent<breakableprop>().breakstyle);
        Assert.Null(c.GetComponent<breakableprop>());

        click("All on");
        Assert.NotNull(c.GetComponent<breakableprop>());
        click("All off");
        // All off removes the component from every prop, leaving the shared list empty.
        Assert.Empty(breakableprop.all);
    }

    [Fact]
    public void textboxesfollowtheirrulesandblockinputwhiletyping()
    {
        ToyBuilding a = program.spawn("crate", Vector3.zero);
        breakableprop pa = a.gameObject.AddComponent<breakableprop>();
        ToyWindowHandler.openwindow();
        ToyWindowHandler.Selected = a.transform;
        program.frames(1);
        type("tbd_pstr", "0.5");
        // Strength below 1 becomes 1, an empty box stores -1 for unset, text that is not a number
        // keeps the last value, and a comma is read as a decimal point.
        Assert.Equal(1f, pa.strength);
        type("tbd_pstr", "");
        Assert.Equal(-1f, pa.strength);
        type("tbd_pstr", "200");
        type("tbd_pstr", "abc");
        Assert.Equal(200f, pa.strength);
        type("tbd_pbit", "1,5");
        Assert.Equal(1.5f, pa.debristime);

        Assert.True(UIScreenInputBlocker.blocking);
        // While a text box has focus, the menu key is ignored and the menu stays drawn.
        Input.presskey(KeyCode.F5);
        program.frames(2);
        Assert.NotEmpty(GUI.lastdrawn);
        clickoutside();
        Assert.False(UIScreenInputBlocker.blocking);

        type("tbd_pcnt", "3");
        Assert.True(UIScreenInputBlocker.blocking);
        // Closing the window also ends typing and releases the input block.
        ToyWindowHandler.closewindow();
        program.frames(1);
        Assert.False(UIScreenInputBlocker.blocking);
    }

    [Fact]
    public void globalsreachtheconfigfileoncetypingendsandcomeback()
    {
        ToyWindowHandler.openwindow();
        program.frames(1);
        click("Settings");
        click("New props start on");
        type("tbd_gstr", "300");
        // The extra frame shows the value is not written while the box still has focus; the file
        // changes only after focus leaves.
        program.frames(1);
        string path = settings.configfile.ConfigFilePath;
        Assert.Contains("prop strength = 150", File.ReadAllText(path));
        clickoutside();
        click("Settings");
        Assert.Contains("prop strength = 300", File.ReadAllText(path));

        // Reading the file into a fresh ConfigFile must give back both changed values.
        settings.bind(new ConfigFile(path, false));
        Assert.True(settings.newpropsstarton.Value);
        Assert.Equal(300f, settings.propstrength.Value);
    }

    [Fact]
    public void clicksonthemenudontreachthegizmoandthewindowstaysonscreen()
    {
        ToyBuilding a = program.spawn("crate", Vector3.zero);
        ToyBuilding b = program.spawn("crate", Vector3.one);
        ToyWindowHandler.openwindow();
        ToyWindowHandler.Selected = a.transform;
        program.frames(2);
        Rect r = GUI.lastwindow;
        Object.FindObjectsOfType<TransformGizmo>()[0].underpointer = b.transform;
        // A press inside the window leaves the selection alone, even with b under the gizmo's
        // pointer, while a press outside the window selects b.
        GUI.pressmouse(new Vector2(r.x + 10f, r.y + r.height - 5f));
        program.frames(1);
        Assert.Equal(a.transform, ToyWindowHandler.Selected);
        GUI.pressmouse(new Vector2(r.x + r.width + 10f, r.y + 10f));
        program.frames(1);
        Assert.Equal(b.transform, ToyWindowHandler.Selected);

        GUI.dragmouse(new Vector2(r.x + 20f, r.y + 10f), new Vector2(5000f, 5000f));
        program.frames(2);
        // Dragging far off screen clamps the window so its left edge sits 60 pixels from the right
        // of the screen and its top 30 from the bottom.
        Assert.Equal(Screen.width - 60f, GUI.lastwindow.x);
        Assert.Equal(Screen.height - 30f, GUI.lastwindow.y);
        GUI.dragmouse(new Vector2(GUI.lastwindow.x + 20f, GUI.lastwindow.y + 10f), new Vector2(32f, 100f));
        program.frames(2);
    }
}
