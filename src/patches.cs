using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx.Logging;
using TABS.Weapons;
using TFBGames;
using Landfall.TABS;
using Landfall.TABS.GameMode;                           // bonk guys stop in wallllll :(
using Landfall.TABS.AI.Components;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HarmonyLib;
using ToyBox;                                           //  there's other toyboxxxx

namespace explodingtoysarefun
{
    /// <summary>
    /// adds the prop destruction row to the toy window once per window instance and wires it to the
    /// selected prop
    /// </summary>
    internal sealed class windowrow : MonoBehaviour
    {
        int rowwindowid;
        void Update()
        {
            // only checks every 20th frame
            if (Time.frameCount % 20 != 0) return;                   // aint shove checkkkk every singleee frame :(
            ToyWindow window = ToyWindow.Instance;                        // toybox winnn is finallyyy herre

            if (window == null || window.EnablePhysics == null) return;              // wait forrrr shoveee checkk to showwww up in windowww
            // the same window is never given a second row, but a new window instance gets its own
            if (window.GetInstanceID() == rowwindowid) return;          // dont repaintt foreverrrrrrr :(

            rowwindowid = window.GetInstanceID();                       // remembering thisss one

            try { addrow(window); }        // slapppp the die if you bonkkk option
            catch (Exception error) { if (patcher.log != null) patcher.log.LogError("could nto put the toggle thing in toyboxxxx window :( " + error); }
        }
        static Transform findrow(Toggle toggle)
        {
            Transform row = toggle.transform;                   // so i have the shoveeee toggle checkkkk box thing

            // climbs at most 3 parents looking for the row that holds the label, and stops at a
            // parent with more than 3 children so it never grabs the whole table
            for (int level = 0; level < 3; level++)               // i want the whole checkkk row wiht the textttt nexttt to the boxxx
            {
                if (row.GetComponentsInChildren<TMP_Text>(true).Length != 0) break; // i foundddd table rowww with textttt in it yupppp
                if (row.GetComponentsInChildren<Text>(true).Length != 0) break; // oldddd uiuiuuiuii textttt thing

                if (row.parent == null || row.parent.childCount > 3) break; // dont goooo too farrr je(plus 3 kids anywayyyy)

                row = row.parent;  // oneee leveellll uppppwarddd
            }
            return row;                               // here you goooo
        }
        static void addrow(ToyWindow window)
        {
            Transform shoverow = findrow(window.EnablePhysics);          // shove row
            Transform pathfindingrow = findrow(window.AffectPathfindingToggle); // affect penfindingg row

            Transform table = shoverow.parent;                    // graggbing table with ALL roowss in itttt not new one

            GameObject newrow = UnityEngine.Object.Instantiate(shoverow.gameObject, table); // copuy shoove row & go in table
            newrow.name = "EnablePropDestruction";                    // renaming the rooowww i sgottt
            // the new row goes right after the shove row
            newrow.transform.SetSiblingIndex(shoverow.GetSiblingIndex() + 1);

            Toggle newtoggle = newrow.GetComponentInChildren<Toggle>(true); // toggle inside copy i made
            newtoggle.onValueChanged.RemoveAllListeners();                // shovveee intoo my button?????
            // starts unchecked without firing any listener
            newtoggle.SetIsOnWithoutNotify(false);                        // off staaaaarrrttt oasaept

            foreach (TMP_Text label in newrow.GetComponentsInChildren<TMP_Text>(true)) label.text = "Enable prop destruct";
            foreach (Text label in newrow.GetComponentsInChildren<Text>(true))         label.text = "Enable prop destruct";

            // this swap witggg other toggles ONLY works if it has no layoutgroup
            if (table.GetComponent<LayoutGroup>() == null)
            {
                RectTransform shovert = shoverow as RectTransform;         // its reallllyyyy typeeee of whatever it isssss?? to move it abouvttt anywayyy
                RectTransform pathfindingrt = pathfindingrow as RectTransform;       // same not sure
                RectTransform newrt = newrow.transform as RectTransform;

                if (shovert != null && pathfindingrt != null && newrt != null)
                {
                    // example: shove row at (0,-40) and pathfinding row at (0,-70) give an offset
                    // of (0,-30), so the new row lands at (0,-70) and the rows under it move down
                    Vector2 offset = pathfindingrt.anchoredPosition - shovert.anchoredPosition; // no need to hardcode the move thing?
                    newrt.anchoredPosition = shovert.anchoredPosition + offset;         // row thingy
                                                                                   // shift the one undddeerrr it as well should be ok :D

                    foreach (Transform other in new[] { pathfindingrow, window.NodesVisibilityButton.transform, window.BakePathfindingButton.transform })
                    {
                        RectTransform otherrt = other as RectTransform;
                        if (otherrt != null) otherrt.anchoredPosition += new Vector2(0f, offset.y);
                    }
                }
            }

            newtoggle.onValueChanged.AddListener(ontoggle); // fliperoooo the thingg

            // keeps the checkbox matching whatever is selected, every frame
            newrow.AddComponent<togglesync>().toggle = newtoggle; // synccccc the checkkkkk win in toyboxx window 
        }
        static void ontoggle(bool on)
        {
            Transform selected = ToyWindowHandler.Selected;           // the thinggggg thatttt i gotttt selectedddddd
            if (selected == null) return;
            breakableprop prop = selected.GetComponent<breakableprop>();  // so do i already have my badsauce

            // add or remove only when the state differs, so toggling never stacks a second
            // component
            if (on && prop == null) { selected.gameObject.AddComponent<breakableprop>(); return; } // i wanna bonk but zero thingggg
            // DestroyImmediate makes the component gone right away, so a GetComponent later in
            // this frame already returns null
            if (!on && prop != null) UnityEngine.Object.DestroyImmediate(prop); // but youu got soameeee we removeeee
        }
    }
    /// <summary>
    /// keeps the toggle's check state and interactable flag matching the current selection
    /// </summary>
    internal sealed class togglesync : MonoBehaviour
    {
        public Toggle toggle;
        void Update()
        {
            if (toggle == null) return;

            Transform selected = ToyWindowHandler.Selected;
            bool shouldcheck = selected != null && selected.GetComponent<breakableprop>() != null;  // thingggg i have soaaceee or not

            // SetIsOnWithoutNotify keeps this sync from calling ontoggle and adding or removing
            // the component itself
            if (toggle.isOn != shouldcheck) toggle.SetIsOnWithoutNotify(shouldcheck); // sync makeupp just in case
            toggle.interactable = selected != null;  // button greyyyy out when nothannn iss seelectedd
        }
    }
    /// <summary>
    /// adds projectile damage to marked props before the normal hit logic runs
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "Hit")]
    internal static class projectilepatch
    {
        static void Prefix(ProjectileHit __instance, RaycastHit sentHit, float multiplier)
        {
            // skips projectiles already marked done; as a Prefix this sees the state before Hit
            // runs
            if (breakableprop.all.Count == 0 || __instance.done) return;

            breakableprop prop = breakableprop.find(sentHit.collider);   // seeeeedd on a thinggg?
            if (prop == null) return;

            // per-frame damage weapons get scaled by frame time: at 60 fps Time.deltaTime is about
            // 0.0167, so damage is multiplied by about 1.67
            float deltaMult = __instance.deltaTime ? Time.deltaTime * 100f : 1f; // still care to scale maybee?
            prop.takedamage(__instance.damage * multiplier * deltaMult, sentHit.point, __instance.transform.forward); // here is ouch
        }
    }
    /// <summary>
    /// applies melee damage to marked props using the same impulse scaling as the weapon
    /// </summary>
    [HarmonyPatch(typeof(CollisionWeapon), "OnCollisionEnter")]
    internal static class meleepatch
    {
        static void Postfix(CollisionWeapon __instance, Collision collision)
        {
            if (breakableprop.all.Count == 0) return;  // quick skip
            // weapons that only collide with rigs ignore hits on things without a rigidbody
            if (__instance.onlyCollideWithRigs && collision.rigidbody == null) return;  // wall whack
            breakableprop prop = breakableprop.find(collision.collider); // someonee bonk
            if (prop == null) return;

            MeleeWeapon melee = __instance.GetComponent<MeleeWeapon>();        // couldnt find anyyy class for swingg :(
            if (melee != null && !melee.canDealDamage) return;  // only ege guy onnn swing true boo

            Rigidbody body = __instance.GetComponent<Rigidbody>();       // my toyboz iss this for sureeee
            if (body == null) return;

            float scale;
            // against a rigidbody the mass gets 10 added, which softens the hit: impulse 30 with
            // mass 5 gives 30/15*0.3 = 0.6, while a static hit gives 30/5*0.3 = 1.8
            if (collision.rigidbody != null) scale = collision.impulse.magnitude / (body.mass + 10f) * 0.3f;  // guy hit
            else scale = collision.impulse.magnitude / body.mass * 0.3f;           // wall :( hit

            scale = Mathf.Clamp(scale * __instance.impactMultiplier / FixedTimeStepService.SmallForceCoefficient, 0f, 2f); // game conssstanting logicccc :(
            // with the clamp to 0..2, anything under 1 deals nothing, so a counted hit does
            // between 1x and 2x damage
            if (scale < 1f) return;                                       // soft bump doesnt count foudddd

            if (__instance.minVelocity != 0f)                                       // velociii
            {
                if (body.velocity.magnitude < __instance.minVelocity) return;     // too slowwww donaynt countt
            }
            // falls back to the other object's position when there are no contact points
            Vector3 point = collision.contactCount > 0 ? collision.GetContact(0).point : collision.transform.position; // where boom spark

            Vector3 swingDir = melee != null ? melee.swingDirection : __instance.transform.forward;
            prop.takedamage(__instance.damage * scale, point, swingDir); // fire ouch
        }
    }
    /// <summary>
    /// applies falloff damage from each explosion to marked props inside its radius
    /// </summary>
    [HarmonyPatch(typeof(Explosion), "Explode")]
    internal static class explosionpatch
    {
        static void Postfix(Explosion __instance)
        {
            if (breakableprop.all.Count == 0) return;
            Vector3 center = __instance.transform.position;                // ggg? here shud be good tho maybeeeee fixx i sayyy outttddd click?
            // keeps radius above zero so the falloff never divides by zero
            float rad = Mathf.Max(__instance.radius, 0.01f);     // bonky ball seen
            float deltaMult = __instance.deltaTime ? Time.deltaTime * 100f : 1f; // still care to scale maybee?

            
            // going backwards keeps the remaining indexes valid if entries get removed during the
            // loop
            for (int i = breakableprop.all.Count - 1; i >= 0; i--) // backword soooo i can remove booom soooo its not copiee issue
            {
                breakableprop prop = breakableprop.all[i];
                if (prop == null) continue;                                       // damm badsauce auto removee gone bye broo/promblem
                float distance;
                if (!prop.distanceto(center, __instance.layerMask, out distance)) continue; // out of blows mask??
                if (distance > rad) continue;                                  // didnt get hittttt

                // linear falloff: radius 4 and distance 1 give 0.75 of the damage, the edge gives
                // 0
                float falloff = Mathf.Clamp01(1f - distance / rad);               // closeerrrr howwww much damm pls
                // pushes from the blast centre toward the prop
                Vector3 away = prop.transform.position - center;                 // explosion money?????
                prop.takedamage(__instance.damage * deltaMult * falloff, center, away);            //ouchie my boo
            }
        }
    }
    /// <summary>
    /// writes and reads the .toyd file that sits next to a .toyl layout
    /// </summary>
    internal static class sidefile
    {
        public static List<ToyBuilding> beforespawn = new List<ToyBuilding>(); // this is beforeeeeeee
        /// <summary>
        /// must run before buildings spawn, since newbuildings treats everything missing from this
        /// snapshot as new
        /// </summary>
        public static void snapshot() { beforespawn = new List<ToyBuilding>(ToyBuilding.Buildings); } // only call this one before the playple is spawnedddd
        public static List<ToyBuilding> newbuildings()
        {
            // HashSet makes each lookup constant time instead of scanning the old list
            HashSet<ToyBuilding> before = new HashSet<ToyBuilding>(beforespawn);         // wat was here before
            List<ToyBuilding> spawned = new List<ToyBuilding>();                         // whattt i plced
            for (int i = 0; i < ToyBuilding.Buildings.Count; i++)
            {
                ToyBuilding x = ToyBuilding.Buildings[i];
                if (x != null && !before.Contains(x)) spawned.Add(x);               // not here before but itss here nowww?????? one i madde gottit
            }
            return spawned;
        }
        /// <summary>
        /// "x/y.toyl" becomes "x/y.toyd"
        /// </summary>
        public static string sidefilepath(string layoutpath) { return Path.ChangeExtension(layoutpath, ".toyd"); } // .toyl path to same thingggg but toyd
        public static void write(string savename) // saveeee
        {
            try
            {
                MapAsset map = TABSSceneManager.CurrentLoadedMap; // same pathh saves useee
                if (map == null) return;
                string mapname = map.MapName;         

                // strips characters not allowed in a file name before using the map name as a
                // folder
                foreach (char x in Path.GetInvalidFileNameChars()) mapname = mapname.Replace(x.ToString(), ""); // sameeeeee cleaned here pls
                string layoutpath = Path.Combine(Main.SavesDirPath, mapname, savename + ".toyl"); // the realll save yayyyyyyyy
                // the side file is only written next to a .toyl that exists, so this has to run
                // after SaveLayout
                if (!File.Exists(layoutpath)) return;                                                    // nothingggg why bother
                StringBuilder text = new StringBuilder();
                // this header tells read to use the line-per-building format instead of the
                // old one-char-per-building one
                text.Append("v2\n"); // anywaaayyssssssssss yippyyy you bonked or not

                for (int i = 0; i < ToyBuilding.Buildings.Count; i++)
                {
                    ToyBuilding x = ToyBuilding.Buildings[i];
                    breakableprop prop = x != null ? x.GetComponent<breakableprop>() : null; // is thiss anotherrr anyy bonkkkkk badsauceeee
                    // entries are written in ToyBuilding.Buildings order and read back by index
                    // over the newly spawned buildings, so both lists have to come out in the same
                    // order
                    text.Append(prop != null ? prop.saveline() : "0;;;;"); // buildingggsss go by indez in orderrrr
                    text.Append('\n');                                   // loging each buidling since theyyy where place bojs soreted?????????
                }
                File.WriteAllText(sidefilepath(layoutpath), text.ToString()); 
            }
            catch (Exception error) { if (patcher.log != null) patcher.log.LogError("no save pro destruc flag4qea :( " + error); }
        }
        public static void read(string layoutpath)
        {
            try
            {
                string sidepath = sidefilepath(layoutpath);               // wehsades my badsauce file
                if (!File.Exists(sidepath)) return;                         // no badsauce no databoy sadeles

                string text = File.ReadAllText(sidepath).Trim();    // spawnd still fine nothign happen

                List<ToyBuilding> spawned = newbuildings(); // the separate gsotthe readddddd

                if (text.StartsWith("v2")) // the safeee one we onboutttt
                {
                    string[] lines = text.Split('\n');     // lineeeee index lud1 count sameee snce first line was loged
                    // the trimmed v2 text splits into the header plus one line per building, so 3
                    // new buildings need exactly 4 lines; any other count means the layout changed
                    // and every entry is skipped
                    if (spawned.Count != lines.Length - 1) return;       // windoooo thing saaaammwww????????????????????????????????????????????? lengthhh

                    for (int i = 0; i < spawned.Count; i++)            // lineeeee 0 is v2 beforeeee
                    {
                        string[] fields = lines[i+1].Trim().Split(';');  // one saavveeddd lineeeee count jsut by index/ idkkkkk
                        // only entries starting with "1" get marked; a building that already has
                        // the component keeps it even if its entry is "0"
                        if (fields[0] != "1") continue; // this one got no badsauce col button hotey por ukkkk

                        breakableprop prop = spawned[i].GetComponent<breakableprop>();
                        if (prop == null) prop = spawned[i].gameObject.AddComponent<breakableprop>();       // make me egotheryyy uqggedd
                        prop.loadline(fields);                                       // fillitwithnumbers
                    }
                    return; 
                }
                // old meathod
                if (spawned.Count != text.Length) return;  // map chanage????
                for (int i = 0; i < spawned.Count; i++)
                {
                    if (text[i] != '1') continue;
                    if (spawned[i].GetComponent<breakableprop>() == null) spawned[i].gameObject.AddComponent<breakableprop>(); // badgayyy see you bakkkkkkkkk
                }
            }
            catch (Exception error) { if (patcher.log != null) patcher.log.LogError("no load the prop destruc info/flags/whatever :( " + error); }
        }
    }
    /// <summary>
    /// writes the side file after the layout itself has been saved
    /// </summary>
    [HarmonyPatch(typeof(ToyWindowHandler), "SaveLayout")] //    THE saveeee button and badsauce savvvvveeee
    internal static class savepatch
    {
        static void Postfix(string saveName) { sidefile.write(saveName); }
    }
    [HarmonyPatch(typeof(ToyWindowHandler), "LoadButtonClick")] //    THE load button
    internal static class loadpatch
    {
        /// <summary>
        /// snapshot in Prefix, read in Postfix, so only the buildings this load spawned get matched
        /// to the saved lines
        /// </summary>
        static void Prefix() { sidefile.snapshot(); }
        static void Postfix(string path) { sidefile.read(path); }
    }
    /// <summary>
    /// when new buildings start marked is enabled, marks only the buildings this click spawned
    /// </summary>
    [HarmonyPatch(typeof(ToyWindowHandler), "ButtonClick")] //    THE spawun place guy button
    internal static class spawnpatch
    {
        static void Prefix() { sidefile.snapshot(); }
        static void Postfix()
        {
            // nothing is marked automatically unless this setting is on
            if (!settings.newpropsstarton.Value) return;                 // if u wanttttt
            List<ToyBuilding> fresh = sidefile.newbuildings(); // see if any windowww guy are new culllllll
            for (int i = 0; i < fresh.Count; i++)
            {
                if (fresh[i].GetComponent<breakableprop>() == null) // just in caseeeeee
                    fresh[i].gameObject.AddComponent<breakableprop>();
            }
        }
    }
    /// <summary>
    /// during a fight, makes units attack marked props that block their way to a target
    /// </summary>
    internal sealed class blockedunits : MonoBehaviour // no bonkk guyssss stop on wallllssssssss>:(
    {
        /// <summary>
        /// also used as the sphere cast radius and as the stuck time added on each check
        /// </summary>
        const float checkinterval = 0.35f;                // no all bonkk so guy notice or not it is gonnaa chokkk boy<:)
        float nextcheck;                          // PLEASE for the loveeee of dayywe woulddddd timer
        readonly Dictionary<int, float> stucktimes = new Dictionary<int, float>(); // bad boy with key as id and value as stuck tiimmeeeeeeeee
        bool loggedonce;                       // just one ladyyyy warning pleeeeee
        void Update()
        {
            if (!breakableprop.inbattle)                     // time notttttt donee gittt baggggbyeee
            {
                // stuck timers reset between fights
                if (stucktimes.Count > 0) stucktimes.Clear();
                return;
            }
            if (!settings.unitshitprops.Value || breakableprop.all.Count == 0) return;// i dont wannn aw laddy if noo badsauce byeeeee page
            if (Time.time < nextcheck) return;                 // ugh ycoll downnn>:( before checckkingggg saveee
            nextcheck = Time.time + checkinterval;
            try { checkunits(); }
            catch (Exception e) { if (!loggedonce && patcher.log != null) patcher.log.LogError("units did nto bonk the walll :( " + e); loggedonce = true; } // one lady
        }
        void checkunits()
        {
            Unit[] units = UnityEngine.Object.FindObjectsOfType<Unit>(); // everybody allllllcapstt
            List<Unit> alive = new List<Unit>();               // dead are not getting targetttt
            for (int i = 0; i < units.Length; i++) // just makingg newwww cleannn lisst yeahhh
            {
                Unit x = units[i];
                if (x != null && !x.dead && !x.isUnitCopy && x.data != null && !x.data.Dead) alive.Add(x);
            }

            for (int i = 0; i < alive.Count; i++)
            {
                Unit unit = alive[i];                       // please mrAI dudea
                if (unit.api != null && !unit.api.Active) continue;

                Rigidbody rig = unit.data.mainRig;                     // motor position and poselevel
                if (rig == null) continue;   // can be removedddd by somrringg so nullllll forggggg

                Vector3 from = unit.data.hip != null ? unit.data.hip.position : rig.position;

                Vector3 targetpos;
                Rigidbody targetrig;            // the target rig that is like 
                if (!findtarget(unit, alive, from, out targetpos, out targetrig)) continue; // wherneeess whos guyy pls


                Vector3 direction = targetpos - from;
                direction.y = 0f;
                float length = direction.magnitude;
                int id = unit.GetInstanceID();            // i gotta rememeber
                // already close enough to attack, or with no horizontal direction, so the stuck
                // timer resets
                if (length <= unit.m_AttackDistance + 0.5f || length < 0.01f) 
                {
                    stucktimes.Remove(id);
                    continue;
                }
                direction /= length;                               // mormalloze

                if (settings.onlywhenstuck.Value)
                {
                    Vector3 velocity = rig.velocity;
                    velocity.y = 0f;                                // ignore lkifff slide downnnn
                    float stuck;                        // whats here beforee whoa
                    stucktimes.TryGetValue(id, out stuck);    // keep past score

                    // slow units build up stuck time one interval per check: with a 1.0 threshold
                    // that takes 3 checks (0.35, 0.70, 1.05)
                    if (velocity.magnitude < 0.8f) stuck += checkinterval; // slow moogveee twill add
                    else stuck = 0f; // a lot forwardddd< still cmang
                    stucktimes[id] = stuck; // new monhey for him
                    if (stuck < settings.stucktime.Value) continue;   // not stuckkkkk????????? faster to next guyyyyyyyyyyyy
                }

                // look distance never goes below 0.1
                RaycastHit[] hits = Physics.SphereCastAll(from, checkinterval, direction, Mathf.Max(settings.hitdistance.Value, 0.1f), Physics.AllLayers, QueryTriggerInteraction.Ignore);
                breakableprop blocking = null;              
                float nearest = float.MaxValue;                      
                Vector3 hitpoint = from;                     

                for (int j = 0; j < hits.Length; j++)        // i see a door
                {
                    RaycastHit hit = hits[j];                 // TELL MEE about it
                    // keeps only the nearest marked, non-dead prop along the path
                    if (hit.collider == null || hit.distance >= nearest) continue;       // some closeeee guy??? no?? next
                    breakableprop prop = breakableprop.find(hit.collider);   //i gotthe badsause
                    if (prop == null || prop.isbroken) continue;                 // ddeadlyyyyyynooo oaoapsddhjj

                    nearest = hit.distance;                         // CLOSEE one iss this says we 
                    blocking = prop;                                       // LOVE YOUUUUUUUUUUUU!!!<3
                    // a distance of 0 means the cast started inside the collider, where hit point
                    // is zero, so the closest bounds point is used instead
                    hitpoint = hit.distance > 0f ? hit.point : hit.collider.bounds.ClosestPoint(from); // point badsauce dont punchhh
                }
                if (blocking == null) continue;

                // swings at the blocking prop while keeping the real target rig
                unit.Attack(hitpoint, targetrig, direction); // shoveeeeeeeeeeeeee
            }
        }
        /// <summary>
        /// uses the unit's own target while it's alive, otherwise picks the nearest enemy by
        /// squared distance; false when there's none
        /// </summary>
        static bool findtarget(Unit unit, List<Unit> alive, Vector3 from, out Vector3 targetpos, out Rigidbody targetrig)
        {
            targetpos = Vector3.zero;                             // default away from me
            targetrig = unit.data.targetMainRig;             // thinkerrr one yoouuu chsenn
            if (targetrig != null)
            {
                DataHandler targetdata = unit.data.targetData;
                // a null targetData is treated as alive
                if (targetdata == null || !targetdata.Dead)
                {
                    targetpos = targetrig.position;

                    return true;
                }
            }
            targetrig = null;                                   // i cant BELIEVEE you diddddntdntdnt thinkerrr
            float nearest = float.MaxValue;                                 // closssssee guy?
            for (int i = 0; i < alive.Count; i++)                 // everybody dude
            {
                Unit x = alive[i];
                if (x == unit || x.Team == unit.Team || x.data.mainRig == null) continue;// itss meee or fellasss>:( so stop sputooo
                float sqrdistance = (x.data.mainRig.position - from).sqrMagnitude;
                if (sqrdistance < nearest) { nearest = sqrdistance; targetrig = x.data.mainRig; }            // newrr clossee guyyy
            }
            if (targetrig == null) return false;                              // no fightingggttttt TIMEEEEEMMHMMMMM!!!
            targetpos = targetrig.position;                                        // goooo whaere it is 
            return true;
        }
    }
    [HarmonyPatch(typeof(RuntimeGizmos.TransformGizmo), "GetTarget")] // no clickings vbehindddd the mennnnnu
    internal static class gizmopatch
    {
        /// <summary>
        /// returning false makes Harmony skip the original GetTarget while mouseovermenu is true
        /// </summary>
        static bool Prefix() { return !propmenu.mouseovermenu(); } // false is like d oll diddtttnotttt bonnnknkk>:(
    }
}
