// Stand-in for the battle game (Landfall.TABS..., TABS.Weapons, TFBGames, RuntimeGizmos and the
// game's UIScreenInputBlocker): the types and fields the plug-in reads, with the host's part of
// each. The game's own damage to units is not modelled.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Player;
using ToyBox;
using UnityEngine;

namespace Landfall.TABS.GameState
{
    public abstract class GameStateListener : MonoBehaviour
    {
        static readonly List<GameStateListener> listeners = new List<GameStateListener>();

        protected virtual void Awake() { listeners.Add(this); }
        protected virtual void OnDestroy() { listeners.Remove(this); }

        public abstract void OnEnterPlacementState();
        public abstract void OnEnterBattleState();

        // Host: the battle starts, and every listener hears of it.
        public static void enterbattle()
        {
            foreach (GameStateListener l in listeners.ToArray()) l.OnEnterBattleState();
        }

        // Host: back to placement.
        public static void enterplacement()
        {
            foreach (GameStateListener l in listeners.ToArray()) l.OnEnterPlacementState();
        }
    }
}

namespace Landfall.TABS
{
    public enum Team { Red, Blue }

    public class Unit : MonoBehaviour
    {
        public bool dead;
        public bool isUnitCopy;
        public DataHandler data;
        public UnitAPI api = new UnitAPI();
        public float m_AttackDistance = 1f;
        public Team Team;

        // What the unit swung at last, for the host to see.
        public int attacks;
        public Vector3 lastattackpoint;
        public Rigidbody lastattacktarget;

        public void Attack(Vector3 position, Rigidbody targetRig, Vector3 forcedDirection)
        {
            attacks++;
            lastattackpoint = position;
            lastattacktarget = targetRig;
        }
    }
}

namespace Landfall.TABS.AI.Components
{
    public class DataHandler : MonoBehaviour
    {
        public bool Dead;
        public Rigidbody mainRig;
        public Transform hip;
        public Rigidbody targetMainRig;
        public DataHandler targetData;
    }
}

namespace Landfall.TABS.AI.Player
{
    public class UnitAPI
    {
        public bool Active = true;
    }
}

namespace Landfall.TABS.GameMode
{
    public sealed class MapAsset
    {
        public string MapName;
    }

    public static class TABSSceneManager
    {
        public static MapAsset CurrentLoadedMap;
    }
}

namespace TFBGames
{
    public static class FixedTimeStepService
    {
        // Scales the small physics forces to the fixed time step; 1 at the game's default step.
        public static float SmallForceCoefficient = 1f;
    }
}

namespace TABS.Weapons
{
    public class ProjectileHit : MonoBehaviour
    {
        public bool done;
        public bool deltaTime;
        public float damage = 10f;

        // A projectile is spent by its hit.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Hit(RaycastHit sentHit, float multiplier)
        {
            done = true;
        }
    }

    public class CollisionWeapon : MonoBehaviour
    {
        public bool onlyCollideWithRigs;
        public float impactMultiplier = 1f;
        public float minVelocity;
        public float damage = 10f;

        // The last thing the weapon struck.
        public Collision lastcollision;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnCollisionEnter(Collision collision)
        {
            lastcollision = collision;
        }
    }

    public class MeleeWeapon : MonoBehaviour
    {
        public bool canDealDamage = true;
        public Vector3 swingDirection;
    }

    public class Explosion : MonoBehaviour
    {
        public float radius = 2f;
        public float damage = 100f;
        public bool deltaTime;
        public LayerMask layerMask = Physics.AllLayers;

        // Blasts that went off, for the host to see.
        public int explosions;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Explode()
        {
            explosions++;
        }
    }
}

namespace RuntimeGizmos
{
    public class TransformGizmo : MonoBehaviour
    {
        // What lies under the mouse; the host sets it, as the game's camera ray would find it.
        public Transform underpointer;

        void Update()
        {
            if (Input.GetMouseButtonDown(0)) GetTarget();
        }

        // A click picks what is under the pointer as ToyBox's selection.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetTarget()
        {
            ToyWindowHandler.Selected = underpointer;
        }
    }
}

public static class UIScreenInputBlocker
{
    public static bool blocking;

    public static void DoBlockInput(bool block) { blocking = block; }
}
