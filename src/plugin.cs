/*
 * Sets up the mod when it loads: binds the config, applies each Harmony patch class on its own,
 * and creates a persistent object hosting the mod's components. settings holds the config entries
 * that act as global defaults. breakableprop keeps one prop's health, its per-prop overrides that
 * fall back to those defaults, and a semicolon-separated save line. When its health runs out it
 * calls debrisspawner.shatter and hides itself. Game state callbacks drive it: entering battle
 * restores the prop and resets its health, and entering placement restores it and clears the
 * static inbattle flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Landfall.TABS.GameState;
using ToyBox;
using UnityEngine;

namespace explodingtoysarefun
{

    /// <summary>
    /// The dependency makes BepInEx load the toyBox plugin first; the Harmony id used in Awake
    /// matches this plugin's GUID.
    /// </summary>
    [BepInPlugin("lanretro.toyboxdestroy", "ToyBox Destruction", "1.1.0")]
    [BepInDependency("me.fern.toyBox")]
    public class Plugin : BaseUnityPlugin // just sets stuff up
    {
        /// <summary>
        /// The logger is handed over before patching because patchall only reports a failed
        /// patch class when log is already set.
        /// </summary>
        void Awake()
        {
            settings.bind(Config);
            // Setting a value no longer writes the file each time; the file is written only when
            // Save is called on it.
            Config.SaveOnConfigSet = false;
            patcher.log = Logger;
            patcher.patchall(new Harmony("lanretro.toyboxdestroy"));

            // DontDestroyOnLoad keeps the holder across scene loads, so its three components last
            // the whole session.
            GameObject holder = new GameObject("aeauiiiiiiiiii");
            UnityEngine.Object.DontDestroyOnLoad(holder);
            holder.AddComponent<windowrow>();
            holder.AddComponent<blockedunits>();
            holder.AddComponent<propmenu>();
        }
    }

    static class patcher
    {
        public static BepInEx.Logging.ManualLogSource log;
        public static void patchall(Harmony harmony) //picks up every harmony patch in the dll so you cant forget one
        {
            // GetTypes throws ReflectionTypeLoadException when some types cannot load; its Types
            // array then holds the loadable ones and null for the rest, which the loop skips.
            Type[] types;
            try
            {
                types = typeof(patcher).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException error)
            {
                types = error.Types;
            }
            for (int i = 0; i < types.Length; i++)
            {
                Type patchclass = types[i];
                if (patchclass == null || !patchclass.IsDefined(typeof(HarmonyPatch), true))
                {
                    continue;
                }
                // Patching one class at a time means a failing class is logged and skipped while
                // the others are still applied.
                try
                {
                    harmony.PatchAll(patchclass);
                }
                catch (Exception error)
                {
                    if (log != null)
                    {
                        log.LogError("Robin's very cool toybox prop destroy thing " + patchclass.Name + " did nto work :( and got skippedd: " + error);
                    }
                }
            }
        }
    }

    static class settings //holds all the config settings
    {
        public static ConfigEntry<string> breakstyle;
        public static ConfigEntry<float> propstrength;
        public static ConfigEntry<bool> sizehealth;
        public static ConfigEntry<float> damagemult;
        public static ConfigEntry<float> weakhitignore;
        public static ConfigEntry<int> randompieces;
        public static ConfigEntry<float> debristime;
        public static ConfigEntry<float> debrisspeed;
        public static ConfigEntry<int> debrislimit;
        public static ConfigEntry<bool> pathfindingpropsbreak;
        public static ConfigEntry<bool> newpropsstarton;
        public static ConfigEntry<bool> unitshitprops;
        public static ConfigEntry<float> hitdistance;
        public static ConfigEntry<bool> onlywhenstuck;
        public static ConfigEntry<float> stucktime;
        public static ConfigEntry<KeyCode> menukey;
        public static ConfigFile configfile;

        /// <summary>
        /// Must run before anything reads a .Value, since every entry is null until then. Bind
        /// returns the value saved in the file when there is one, or the default.
        /// </summary>
        public static void bind(ConfigFile config)
        {
            configfile = config;
            // Only "Material" or "Random" is accepted, and globalmode treats anything but exactly
            // "Random" as Material.
            breakstyle = config.Bind("Destruction", "break style", "Material",
                new ConfigDescription("material: it breaks all the pieces apart, random: it chops it up into random pieces (like a glass shatter)",
                new AcceptableValueList<string>("Material", "Random")));
            menukey = config.Bind("Menu", "Menu key", KeyCode.F5, "hides or shows the destruction menu that pops up next to toybox");
            propstrength = config.Bind("Destruction", "prop strength", 150f, "how much damage a prop takes before breaking apart like lego bricks");
            sizehealth = config.Bind("Destruction", "size health", true, "big props get more strength/health than smaller ones");
            damagemult = config.Bind("Destruction", "Damage mult", 1f, "higher means props break easier");
            weakhitignore = config.Bind("Destruction", "Weak hit ignore", 0f, "hits that do less than this do not do any damage to props");
            // shatter splits this count across a prop's meshes by triangle share and gives every
            // mesh at least one piece, so the real count can differ.
            randompieces = config.Bind("Destruction", "Random break size amount", 12, "how many pieces a prop breaks into when break style is Random");
            // Zero or less means debris never times out, because debrispiece skips its timer then.
            debristime = config.Bind("Destruction", "Debris timee", 20f, "how many seconds until the debris disappear. 0 is forever, forever is laggy.");
            debrisspeed = config.Bind("Destruction", "Debris fast", 6f, "how fast the pieces get launched from origin");
            // shatter treats anything below 1 as 1.
            debrislimit = config.Bind("Destruction", "Debris limit", 250, "the maximum amount of debris at once");
            pathfindingpropsbreak = config.Bind("Destruction", "Pathfinding props break", true, "props with affect pathfinding can also break");
            newpropsstarton = config.Bind("Destruction", "New props start on", false, "the default is that props start with destruction");
            unitshitprops = config.Bind("Units", "Units hit props", true, "units hit props that are in the way of their target so they dont just stand there in a 4 wall prison. there quietfox");
            hitdistance = config.Bind("Units", "Hit dist", 2.5f, "how far in front of them a unit looks for a prop to hit because they have short-sighted vision");
            onlywhenstuck = config.Bind("Units", "Only when stuck", true, "units only hit props after they stop moving. turn it off and they hit any prop in te way");
            stucktime = config.Bind("Units", "Stuck time", 0.8f, "how many seconds a unit stands still before its stuck");
        }
        public static breakmode globalmode()
        {
            return breakstyle.Value == "Random" ? breakmode.random : breakmode.bymaterial;
        }
    }


    /// <summary>
    /// Per-prop breakable state driven by game state callbacks; damage arrives through takedamage.
    /// </summary>
    sealed class breakableprop : GameStateListener
    {
        /// <summary>
        /// Each instance is listed from Awake until OnDestroy. inbattle is shared by all props and
        /// set by whichever one gets a state callback.
        /// </summary>
        public static readonly List<breakableprop> all = new List<breakableprop>();
        public static bool inbattle;

        /// <summary>
        /// A negative value here and in debristime means use the global setting; for piececount
        /// that applies to anything below 1.
        /// </summary>
        public float strength = -1f;
        public float debristime = -1f;
        public int piececount = -1;

        /// <summary>
        /// Health is set lazily. restore clears healthset, so the next battle or hit recomputes it
        /// from maxhealth with the current settings.
        /// </summary>
        float health;
        bool healthset;
        bool broken;
        // Whether the body was kinematic before breaking, so restoring gives a physics prop back
        // its physics.
        bool waskinematic;
        ToyBuilding building;
        /// <summary>
        /// Refreshed on each battle start, or filled on first use by distanceto.
        /// </summary>
        Collider[] colliders;
        readonly List<GameObject> debris = new List<GameObject>();
        readonly List<Renderer> hiddenrenderers = new List<Renderer>();
        readonly List<Collider> hiddencolliders = new List<Collider>();

        /// <summary>
        /// 0 follows the global setting, 1 breaks by material and 2 breaks randomly; loadline
        /// clamps to this range.
        /// </summary>
        public int breakstyle;

        public bool isbroken { get { return broken; } }


        protected override void Awake()
        {
            base.Awake();
            all.Add(this);
        }
        /// <summary>
        /// restore also destroys this prop's debris, so none outlives the prop.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            all.Remove(this);
            restore();
        }
        public override void OnEnterPlacementState()
        {
            inbattle = false;
            restore();
        }
        /// <summary>
        /// Restoring first brings back a prop broken in the last battle. Colliders are then reread
        /// and health recomputed so the fight starts at full strength.
        /// </summary>
        public override void OnEnterBattleState()
        {
            inbattle = true;
            if (broken)
            {
                restore();
            }
            colliders = GetComponentsInChildren<Collider>();
            resethealth();
        }

        /// <summary>
        /// Finds the prop owning any child collider that was hit by walking up the parents; returns
        /// null for null or for colliders outside a prop.
        /// </summary>
        public static breakableprop find(Collider collider)
        {
            if (collider == null)
            {
                return null;
            }
            return collider.GetComponentInParent<breakableprop>();
        }

        /// <summary>
        /// An explicit strength wins and skips size scaling. Otherwise the global strength is
        /// scaled by the bounds diagonal / 4, clamped to 0.5..8. Example: 150 with 4x4x2 bounds has
        /// diagonal 6, giving factor 1.5 and health 225. The result is at least 1.
        /// </summary>
        public float maxhealth()
        {
            if (strength >= 0f)
            {
                return Mathf.Max(strength, 1f);
            }
            float result = settings.propstrength.Value;
            if (settings.sizehealth.Value)
            {
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                // A new Bounds sits at the origin, so the first renderer's bounds replace it;
                // encapsulating into it would stretch the box to the world origin.
                Bounds bounds = new Bounds();
                bool found = false;
                for (int i = 0; i < renderers.Length; i++)
                {
                    if (renderers[i] == null)
                    {
                        continue;
                    }
                    if (!found)
                    {
                        bounds = renderers[i].bounds;
                        found = true;
                    }
                    else
                    {
                        bounds.Encapsulate(renderers[i].bounds);
                    }
                }
                if (found)
                {
                    result *= Mathf.Clamp(bounds.size.magnitude / 4f, 0.5f, 8f);
                }
            }
            return Mathf.Max(result, 1f);
        }
        private void resethealth()
        {
            health = maxhealth();
            healthset = true;
        }

        public breakmode getmode()
        {
            if (breakstyle == 1)
            {
                return breakmode.bymaterial;
            }
            if (breakstyle == 2)
            {
                return breakmode.random;
            }
            return settings.globalmode();
        }
        public int getpiececount()
        {
            return piececount >= 1 ? piececount : settings.randompieces.Value;
        }
        public float getdebristime()
        {
            return debristime >= 0f ? debristime : settings.debristime.Value;
        }
        /// <summary>
        /// Copies only the per-prop overrides, not health or broken state.
        /// </summary>
        public void copysettings(breakableprop other)
        {
            strength = other.strength;
            breakstyle = other.breakstyle;
            debristime = other.debristime;
            piececount = other.piececount;
        }

        public string saveline()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            // Format is 1;strength;breakstyle;debristime;piececount with global-valued fields left
            // empty; for example strength 200 and style 2 give "1;200;2;;". The invariant culture
            // keeps the decimal point the same on every locale.
            return "1;"
                + (strength >= 0f ? strength.ToString(culture) : "") + ";"
                + breakstyle.ToString(culture) + ";"
                + (debristime >= 0f ? debristime.ToString(culture) : "") + ";"
                + (piececount >= 1 ? piececount.ToString(culture) : "");
        }
        /// <summary>
        /// Field 0 (the tag) is skipped. A missing or unparsable field resets to its "use global"
        /// value, so empty fields round-trip. The count is not range checked here;
        /// getpiececount ignores anything below 1.
        /// </summary>
        public void loadline(string[] fields)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            float floatvalue;
            strength = fields.Length > 1 && float.TryParse(fields[1], System.Globalization.NumberStyles.Float, culture, out floatvalue) ? floatvalue : -1f;
            int intvalue;
            // Out-of-range styles are clamped, so 5 loads as 2.
            breakstyle = fields.Length > 2 && int.TryParse(fields[2], System.Globalization.NumberStyles.Integer, culture, out intvalue) ? Mathf.Clamp(intvalue, 0, 2) : 0;
            debristime = fields.Length > 3 && float.TryParse(fields[3], System.Globalization.NumberStyles.Float, culture, out floatvalue) ? floatvalue : -1f;
            piececount = fields.Length > 4 && int.TryParse(fields[4], System.Globalization.NumberStyles.Integer, culture, out intvalue) ? intvalue : -1;
        }

        public void takedamage(float amount, Vector3 point, Vector3 direction)
        {
            if (broken)
            {
                return;
            }
            // When pathfinding props may not break, map-layer buildings ignore damage.
            if (!settings.pathfindingpropsbreak.Value)
            {
                if (building == null)
                {
                    building = GetComponent<ToyBuilding>();
                }
                if (building != null && building.IsMapLayer)
                {
                    return;
                }
            }
            float scaled = amount * settings.damagemult.Value;
            // Example: 10 damage with mult 1.5 is 15, which a weakhitignore of 20 drops. A hit
            // equal to the threshold is dropped too, and zero or negative damage never heals.
            if (scaled <= settings.weakhitignore.Value || scaled <= 0f)
            {
                return;
            }
            // Covers props hit before any battle-state callback set their health.
            if (!healthset)
            {
                resethealth();
            }
            health -= scaled;
            if (health > 0f)
            {
                return;
            }
            // broken is set before shatter, so later hits return early and the prop is still
            // hidden even if spawning throws.
            broken = true;
            try
            {
                debrisspawner.shatter(transform, point, direction, debris, getmode(), getpiececount(), getdebristime());
            }
            catch (Exception error)
            {
                if (patcher.log != null)
                {
                    patcher.log.LogError("thing broke but the debrissssss did nto spawn :( " + error);
                }
            }
            // Only renderers that were enabled are recorded, so restore re-enables just those and
            // leaves parts that were already off as they were.
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] != null && renderers[i].enabled)
                {
                    hiddenrenderers.Add(renderers[i]);
                    renderers[i].enabled = false;
                }
            }
            Collider[] childcolliders = GetComponentsInChildren<Collider>();
            for (int i = 0; i < childcolliders.Length; i++)
            {
                if (childcolliders[i] != null && childcolliders[i].enabled)
                {
                    hiddencolliders.Add(childcolliders[i]);
                    childcolliders[i].enabled = false;
                }
            }
            // A frozen, non-colliding body keeps the hidden prop from moving or blocking; the old
            // kinematic flag is kept for restore.
            Rigidbody body = GetComponent<Rigidbody>();
            if (body != null)
            {
                waskinematic = body.isKinematic;
                body.isKinematic = true;
                body.detectCollisions = false;
            }
        }

        /// <summary>
        /// Gives the shortest distance from center to the axis-aligned bounds of any enabled
        /// collider on a layer in the mask, so rotated colliders are measured loosely. Returns
        /// false when broken or when nothing matches.
        /// </summary>
        public bool distanceto(Vector3 center, int layermask, out float distance)
        {
            distance = float.MaxValue;
            if (broken)
            {
                return false;
            }
            if (colliders == null)
            {
                colliders = GetComponentsInChildren<Collider>();
            }
            bool any = false;
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (collider == null || !collider.enabled)
                {
                    continue;
                }
                // Example: layer 8 tests bit 256 of the mask.
                if ((layermask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float candidate = Vector3.Distance(collider.bounds.ClosestPoint(center), center);
                if (candidate < distance)
                {
                    distance = candidate;
                }
                any = true;
            }
            return any;
        }

        /// <summary>
        /// This also runs on props that are not broken. The lists are then empty, so it only clears
        /// healthset.
        /// </summary>
        private void restore()
        {
            for (int i = 0; i < hiddenrenderers.Count; i++)
            {
                if (hiddenrenderers[i] != null)
                {
                    hiddenrenderers[i].enabled = true;
                }
            }
            for (int i = 0; i < hiddencolliders.Count; i++)
            {
                if (hiddencolliders[i] != null)
                {
                    hiddencolliders[i].enabled = true;
                }
            }
            hiddenrenderers.Clear();
            hiddencolliders.Clear();
            for (int i = 0; i < debris.Count; i++)
            {
                if (debris[i] != null)
                {
                    UnityEngine.Object.Destroy(debris[i]);
                }
            }
            debris.Clear();
            // The body is only touched after a break, because waskinematic is recorded only in
            // takedamage.
            if (broken)
            {
                Rigidbody body = GetComponent<Rigidbody>();
                if (body != null)
                {
                    body.isKinematic = waskinematic;
                    body.detectCollisions = true;
                }
            }
            broken = false;
            healthset = false;
        }
    }
}
