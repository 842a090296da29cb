/*
 * Checks the extra "Enable prop destruct" row added to the toy window. It sits right below the
 * shove row and pushes the rows under it down, follows the selected prop, greys out with nothing
 * selected, and is added only once per new window.
 */
using explodingtoysarefun;
using TMPro;
using ToyBox;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("game")]
public sealed class windowrowtests
{
    public windowrowtests() { world.reset(); }

    /// <summary>
    /// The physics toggle's grandparent holds the rows; passing true includes inactive toggles.
    /// </summary>
    static Toggle[] toggles()
    {
        return ToyWindow.Instance.EnablePhysics.transform.parent.parent.GetComponentsInChildren<Toggle>(true);
    }

    [Fact]
    public void rowfollowsshoverowandmarksselectedprop()
    {
        ToyWindowHandler.openwindow();
        ToyBuilding a = program.spawn("crate", Vector3.zero);
        ToyBuilding b = program.spawn("crate", Vector3.one);
        program.frames(20);
        Transform shove = ToyWindow.Instance.EnablePhysics.transform.parent;
        Toggle ours = toggles()[1];
        // Our row must be the shove row's next sibling.
        Assert.Equal(shove.GetSiblingIndex() + 1, ours.transform.parent.GetSiblingIndex());
        Assert.Equal("Enable prop destruct", ours.transform.parent.GetComponentInChildren<TMP_Text>(true).text);
        Assert.False(ours.isOn);
        // Our row sits at -70, and the pathfinding toggle and bake button below it end up at -100
        // and -160.
        Assert.Equal(-70f, ((RectTransform)ours.transform.parent).anchoredPosition.y);
        Assert.Equal(-100f, ((RectTransform)ToyWindow.Instance.AffectPathfindingToggle.transform.parent).anchoredPosition.y);
        Assert.Equal(-160f, ((RectTransform)ToyWindow.Instance.BakePathfindingButton.transform).anchoredPosition.y);

        // Switching the toggle adds or removes breakableprop on the selected prop, and changing
        // the selection resets the toggle to that prop's state.
        ToyWindowHandler.Selected = a.transform;
        ours.isOn = true;
        Assert.NotNull(a.GetComponent<breakableprop>());
        ToyWindowHandler.Selected = b.transform;
        program.frames(1);
        Assert.False(ours.isOn);
        ToyWindowHandler.Selected = a.transform;
        program.frames(1);
        ours.isOn = false;
        Assert.Null(a.GetComponent<breakableprop>());
    }

    [Fact]
    public void rowgreysoutkeepsshoveapartandcomesoncepernewwindow()
    {
        ToyWindowHandler.openwindow();
        ToyBuilding a = program.spawn("crate", Vector3.zero);
        program.frames(40);
        Assert.Equal(3, toggles().Length);
        // With nothing selected, the row cannot be clicked.
        Assert.False(toggles()[1].interactable);

        ToyWindowHandler.Selected = a.transform;
        // The shove toggle still drives physics only and does not mark the prop.
        ToyWindow.Instance.EnablePhysics.isOn = true;
        Assert.True(ToyWindowHandler.physics);
        Assert.Null(a.GetComponent<breakableprop>());

        ToyWindowHandler.closewindow();
        program.frames(1);
        ToyWindowHandler.openwindow();
        program.frames(40);
        // Reopening gives a new window with one row again, not a second copy.
        Assert.Equal(3, toggles().Length);
    }
}
