/*
 * Checks how units deal with breakable props. A unit blocked from its enemy by a wall attacks the
 * wall once it has been stuck long enough, and with the stuck rule off, a unit inside the wall
 * attacks at once. The constructor places one breakable wall across the z axis between the units.
 */
using explodingtoysarefun;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.GameState;
using UnityEngine;
using Xunit;

[Collection("game")]
public sealed class unittests
{
    public unittests()
    {
        world.reset();
        // A wall spanning z 1 to 3, x and y -2 to 2.
        program.spawn("wall", new Vector3(0f, 0f, 2f)).gameObject.AddComponent<breakableprop>();
    }

    /// <summary>
    /// Builds the minimum a Unit needs here: a DataHandler with a main rigidbody and hip on the
    /// unit's own object, plus the target's rig and data when a target is given.
    /// </summary>
    static Unit unit(Team team, Vector3 at, Unit target)
    {
        GameObject go = new GameObject("unit");
        go.transform.position = at;
        Unit u = go.AddComponent<Unit>();
        u.Team = team;
        u.data = go.AddComponent<DataHandler>();
        u.data.mainRig = go.AddComponent<Rigidbody>();
        u.data.hip = go.transform;
        if (target != null)
        {
            u.data.targetMainRig = target.data.mainRig;
            u.data.targetData = target.data;
        }
        return u;
    }

    [Fact]
    public void astuckunithitsthepropinitswayafterstucktime()
    {
        Unit blue = unit(Team.Blue, new Vector3(0f, 0f, 8f), null);
        Unit red = unit(Team.Red, Vector3.zero, blue);
        GameStateListener.enterbattle();
        // Red has blue as its target with the wall in between: no attack after 30 frames, at least
        // one after 66.
        program.frames(30);
        Assert.Equal(0, red.attacks);
        program.frames(36);
        Assert.NotEqual(0, red.attacks);
        // The hit lands on the wall face nearest red, at z 1, and is reported against red's own
        // target, blue's rig. Blue has no target and never attacks.
        Assert.Equal(new Vector3(0f, 0f, 1f), red.lastattackpoint);
        Assert.Equal(blue.data.mainRig, red.lastattacktarget);
        Assert.Equal(0, blue.attacks);
    }

    [Fact]
    public void stucktimertargetchoiceandsweepsstartinginside()
    {
        settings.onlywhenstuck.Value = false;
        // Red starts inside the wall at z 1.5 with no target. Of the blue units 6.5 and 7.5 away,
        // the nearer one at z 8 is picked.
        Unit red = unit(Team.Red, new Vector3(0f, 0f, 1.5f), null);
        Unit blue = unit(Team.Blue, new Vector3(0f, 0f, 8f), null);
        unit(Team.Blue, new Vector3(0f, 0f, -6f), null);
        GameStateListener.enterbattle();
        program.frames(22);
        int seen = red.attacks;
        Assert.NotEqual(0, seen);
        // A sweep that starts inside the wall hits at red's own position.
        Assert.Equal(new Vector3(0f, 0f, 1.5f), red.lastattackpoint);
        Assert.Equal(blue.data.mainRig, red.lastattacktarget);

        settings.onlywhenstuck.Value = true;
        // Once the stuck rule is back on, a unit moving at 2 along z is not stuck, so no further
        // attacks happen.
        red.data.mainRig.velocity = new Vector3(0f, 0f, 2f);
        program.frames(80);
        Assert.Equal(seen, red.attacks);
    }
}
