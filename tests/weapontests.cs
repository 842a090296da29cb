/*
 * Checks that game weapons damage breakable props: projectile hits, melee collisions scaled by
 * impact, and explosions with distance falloff and layer masks. Battle is entered in the
 * constructor, and props without breakableprop must never be affected.
 */
using explodingtoysarefun;
using Landfall.TABS.GameState;
using TABS.Weapons;
using ToyBox;
using UnityEngine;
using Xunit;

[Collection("game")]
public sealed class weapontests
{
    public weapontests()
    {
        world.reset();
        GameStateListener.enterbattle();
    }

    static ToyBuilding prop(Vector3 at, float strength)
    {
        ToyBuilding b = program.spawn("crate", at);
        b.gameObject.AddComponent<breakableprop>().strength = strength;
        return b;
    }

    static bool broken(ToyBuilding b)
    {
        return b.GetComponent<breakableprop>().isbroken;
    }

    /// <summary>
    /// The hit point is the collider's own position; done and perframe set the arrow's done and
    /// deltaTime flags before Hit runs.
    /// </summary>
    static void shoot(Collider c, float damage, bool done, bool perframe)
    {
        ProjectileHit arrow = new GameObject("arrow").AddComponent<ProjectileHit>();
        arrow.damage = damage;
        arrow.done = done;
        arrow.deltaTime = perframe;
        RaycastHit hit = new RaycastHit();
        hit.collider = c;
        hit.point = c.transform.position;
        arrow.Hit(hit, 1f);
    }

    static CollisionWeapon sword()
    {
        GameObject go = new GameObject("sword");
        go.AddComponent<Rigidbody>().mass = 5f;
        go.AddComponent<MeleeWeapon>().swingDirection = Vector3.forward;
        CollisionWeapon w = go.AddComponent<CollisionWeapon>();
        w.damage = 100f;
        return w;
    }

    static bool whack(CollisionWeapon w, ToyBuilding b, float impulse)
    {
        // Sends a collision with the given impulse along x at the prop's position, then reports
        // whether the prop broke.
        enginehost.collide(w.gameObject, new Collision(b.GetComponent<Collider>(), new Vector3(impulse, 0f, 0f), b.transform.position));
        return broken(b);
    }

    [Fact]
    public void projectilesbreakmarkedpropsthroughchildcolliders()
    {
        ToyBuilding a = prop(Vector3.zero, 150f);
        GameObject kid = new GameObject("kid");
        kid.transform.SetParent(a.transform);
        // The hit is on a child collider, yet the parent crate breaks.
        shoot(kid.AddComponent<BoxCollider>(), 200f, false, false);
        Assert.True(broken(a));

        ToyBuilding b = prop(Vector3.one, 150f);
        shoot(b.GetComponent<Collider>(), 200f, true, false);
        // An arrow already marked done deals no damage.
        Assert.False(broken(b));
        program.frames(1);
        // On the next frame, a hit of 100 with the deltaTime flag set still breaks this
        // 150-strength crate.
        shoot(b.GetComponent<Collider>(), 100f, false, true);
        Assert.True(broken(b));

        ToyBuilding plain = program.spawn("crate", Vector3.up);
        shoot(plain.GetComponent<Collider>(), 1000f, false, false);
        Assert.True(plain.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void meleedealsdamagetimesimpulsescale()
    {
        // With damage 100, mass 5 and impulse 30, the hit breaks a crate of strength 179 but not
        // one of 181, so the scaled damage lands between their health values.
        Assert.True(whack(sword(), prop(Vector3.zero, 179f), 30f));
        Assert.False(whack(sword(), prop(Vector3.one, 181f), 30f));
    }

    [Fact]
    public void meleescalerulesletsoftorbarredhitsthrough()
    {
        ToyBuilding b = prop(Vector3.zero, 1f);
        // An impulse of 10 is too soft to hurt even strength 1. A weapon that cannot deal damage,
        // one below its minimum velocity, or one limited to rigs does nothing either.
        Assert.False(whack(sword(), b, 10f));
        CollisionWeapon blunt = sword();
        blunt.GetComponent<MeleeWeapon>().canDealDamage = false;
        Assert.False(whack(blunt, b, 30f));
        CollisionWeapon slow = sword();
        slow.minVelocity = 5f;
        Assert.False(whack(slow, b, 30f));
        CollisionWeapon rigsonly = sword();
        rigsonly.onlyCollideWithRigs = true;
        Assert.False(whack(rigsonly, b, 30f));
        // Once the crate has its own Rigidbody, an impulse of 30 no longer breaks it, but 60 does.
        b.gameObject.AddComponent<Rigidbody>();
        Assert.False(whack(sword(), b, 30f));
        Assert.True(whack(sword(), b, 60f));
    }

    [Fact]
    public void explosionsfalloffwithdistanceandkeeptotheirlayers()
    {
        ToyBuilding near = prop(new Vector3(0f, 0f, 2f), 150f);
        ToyBuilding tough = prop(new Vector3(0f, 0f, -2f), 151f);
        ToyBuilding far = prop(new Vector3(0f, 0f, 6f), 1f);
        ToyBuilding masked = prop(new Vector3(2f, 0f, 0f), 1f);
        masked.gameObject.layer = 3;
        ToyBuilding plain = program.spawn("crate", new Vector3(-2f, 0f, 0f));
        Explosion boom = new GameObject("boom").AddComponent<Explosion>();
        boom.radius = 4f;
        boom.damage = 200f;
        // The mask leaves out layer 3, so the crate on that layer is skipped.
        boom.layerMask = ~(1 << 3);
        boom.Explode();
        // Near and tough are both 2 from the centre, so the damage reaching them lies between the
        // health of crates with strength 150 and 151. Far, at 6, is outside the radius of 4.
        Assert.True(broken(near));
        Assert.False(broken(tough));
        Assert.False(broken(far));
        Assert.False(broken(masked));
        Assert.True(plain.GetComponent<Renderer>().enabled);
    }
}
