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
            ToyWindow f = ToyWindow.Instance;                        // toybox winnn is finallyyy herre

            if (f == null || f.EnablePhysics == null) return;              // wait forrrr shoveee checkk to showwww up in windowww
            // the same window is never given a second row, but a new window instance gets its own
            if (f.GetInstanceID() == rowwindowid) return;          // dont repaintt foreverrrrrrr :(

            rowwindowid = f.GetInstanceID();                       // remembering thisss one

            try { addrow(f); }        // slapppp the die if you bonkkk option
            catch (Exception errrr) { if (patcher.log != null) patcher.log.LogError("could nto put the toggle thing in toyboxxxx window :( " + errrr); }
        }
        static Transform findrow(Toggle tgg)
        {
            Transform whatrowww = tgg.transform;                   // so i have the shoveeee toggle checkkkk box thing

            // climbs at most 3 parents looking for the row that holds the label, and stops at a
            // parent with more than 3 children so it never grabs the whole table
            for (int levelllll = 0; levelllll < 3; levelllll++)               // i want the whole checkkk row wiht the textttt nexttt to the boxxx
            {
                if (whatrowww.GetComponentsInChildren<TMP_Text>(true).Length != 0) break; // i foundddd table rowww with textttt in it yupppp
                if (whatrowww.GetComponentsInChildren<Text>(true).Length != 0) break; // oldddd uiuiuuiuii textttt thing

                if (whatrowww.parent == null || whatrowww.parent.childCount > 3) break; // dont goooo too farrr je(plus 3 kids anywayyyy)

                whatrowww = whatrowww.parent;  // oneee leveellll uppppwarddd
            }
            return whatrowww;                               // here you goooo
        }
        static void addrow(ToyWindow wnn)
        {
            Transform shovvv = findrow(wnn.EnablePhysics);          // shove row
            Transform aff = findrow(wnn.AffectPathfindingToggle); // affect penfindingg row

            Transform ntttntn = shovvv.parent;                    // graggbing table with ALL roowss in itttt not new one

            GameObject newwboxxhhh = UnityEngine.Object.Instantiate(shovvv.gameObject, ntttntn); // copuy shoove row & go in table
            newwboxxhhh.name = "EnablePropDestruction";                    // renaming the rooowww i sgottt
            // the new row goes right after the shove row
            newwboxxhhh.transform.SetSiblingIndex(shovvv.GetSiblingIndex( )+ 1);

            Toggle neecheckks = newwboxxhhh.GetComponentInChildren<Toggle>(true); // toggle inside copy i made
            neecheckks.onValueChanged.RemoveAllListeners();                // shovveee intoo my button?????
            // starts unchecked without firing any listener
            neecheckks.SetIsOnWithoutNotify(false);                        // off staaaaarrrttt oasaept

            foreach (TMP_Text textt in newwboxxhhh.GetComponentsInChildren<TMP_Text>(true)) textt.text = "Enable prop destruct";
            foreach (Text textt in newwboxxhhh.GetComponentsInChildren<Text>(true))         textt.text = "Enable prop destruct";

            // this swap witggg other toggles ONLY works if it has no layoutgroup
            if (ntttntn.GetComponent<LayoutGroup>() == null)
            {
                RectTransform rt = shovvv as RectTransform;         // its reallllyyyy typeeee of whatever it isssss?? to move it abouvttt anywayyy
                RectTransform rtaff = aff as RectTransform;       // same not sure
                RectTransform newrt = newwboxxhhh.transform as RectTransform;

                if (rt != null && rtaff != null && newrt != null)
                {
                    // example: shove row at (0,-40) and pathfinding row at (0,-70) give an offset
                    // of (0,-30), so the new row lands at (0,-70) and the rows under it move down
                    Vector2 faffff = rtaff.anchoredPosition - rt.anchoredPosition; // no need to hardcode the move thing?
                    newrt.anchoredPosition = rt.anchoredPosition + faffff;         // row thingy
                                                                                   // shift the one undddeerrr it as well should be ok :D

                    foreach (Transform other in new[] { aff, wnn.NodesVisibilityButton.transform, wnn.BakePathfindingButton.transform })
                    {
                        RectTransform otherr = other as RectTransform;
                        if (otherr != null) otherr.anchoredPosition += new Vector2(0f, faffff.y);
                    }
                }
            }

            neecheckks.onValueChanged.AddListener(ontoggle); // fliperoooo the thingg

            // keeps the checkbox matching whatever is selected, every frame
            newwboxxhhh.AddComponent<togglesync>().toggle = neecheckks; // synccccc the checkkkkk win in toyboxx window 
        }
        static void ontoggle(bool onnn)
        {
            Transform seltd = ToyWindowHandler.Selected;           // the thinggggg thatttt i gotttt selectedddddd
            if (seltd == null) return;
            breakableprop rnnngbrooo = seltd.GetComponent<breakableprop >();  // so do i already have my badsauce

            // add or remove only when the state differs, so toggling never stacks a second
            // component
            if (onnn && rnnngbrooo == null) { seltd.gameObject.AddComponent<breakableprop>(); return; } // i wanna bonk but zero thingggg
            // DestroyImmediate makes the component gone right away, so a GetComponent later in
            // this frame already returns null
            if (!onnn && rnnngbrooo != null) UnityEngine.Object.DestroyImmediate(rnnngbrooo); // but youu got soameeee we removeeee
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

            Transform seltd = ToyWindowHandler.Selected;
            bool shoulddcheckkk = seltd != null && seltd.GetComponent<breakableprop>() != null;  // thingggg i have soaaceee or not

            // SetIsOnWithoutNotify keeps this sync from calling ontoggle and adding or removing
            // the component itself
            if (toggle.isOn != shoulddcheckkk) toggle.SetIsOnWithoutNotify(shoulddcheckkk); // sync makeupp just in case
            toggle.interactable = seltd != null;  // button greyyyy out when nothannn iss seelectedd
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

            breakableprop rrrr = breakableprop.find(sentHit.collider);   // seeeeedd on a thinggg?
            if (rrrr == null) return;

            // per-frame damage weapons get scaled by frame time: at 60 fps Time.deltaTime is about
            // 0.0167, so damage is multiplied by about 1.67
            float deltaMult = __instance.deltaTime ? Time.deltaTime * 100f : 1f; // still care to scale maybee?
            rrrr.takedamage(__instance.damage * multiplier * deltaMult, sentHit.point, __instance.transform.forward); // here is ouch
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
            breakableprop rrrr = breakableprop.find(collision.collider); // someonee bonk
            if (rrrr == null) return;

            MeleeWeapon maybeeeeee = __instance.GetComponent<MeleeWeapon>();        // couldnt find anyyy class for swingg :(
            if (maybeeeeee != null && !maybeeeeee.canDealDamage) return;  // only ege guy onnn swing true boo

            Rigidbody rrrrr = __instance.GetComponent<Rigidbody>();       // my toyboz iss this for sureeee
            if (rrrrr == null) return;

            float scale;
            // against a rigidbody the mass gets 10 added, which softens the hit: impulse 30 with
            // mass 5 gives 30/15*0.3 = 0.6, while a static hit gives 30/5*0.3 = 1.8
            if (collision.rigidbody != null) scale = collision.impulse.magnitude / (rrrrr.mass + 10f) * 0.3f;  // guy hit
            else scale = collision.impulse.magnitude / rrrrr.mass * 0.3f;           // wall :( hit

            scale = Mathf.Clamp(scale * __instance.impactMultiplier / FixedTimeStepService.SmallForceCoefficient, 0f, 2f); // game conssstanting logicccc :(
            // with the clamp to 0..2, anything under 1 deals nothing, so a counted hit does
            // between 1x and 2x damage
            if (scale < 1f) return;                                       // soft bump doesnt count foudddd

            if (__instance.minVelocity != 0f)                                       // velociii
            {
                if (rrrrr.velocity.magnitude < __instance.minVelocity) return;     // too slowwww donaynt countt
            }
            // falls back to the other object's position when there are no contact points
            Vector3 wherrr = collision.contactCount > 0 ? collision.GetContact(0).point : collision.transform.position; // where boom spark

            Vector3 swingDir = maybeeeeee != null ? maybeeeeee.swingDirection : __instance.transform.forward;
            rrrr.takedamage(__instance.damage * scale, wherrr, swingDir); // fire ouch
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
            Vector3 bkbkbkbfhhh = __instance.transform.position;                // ggg? here shud be good tho maybeeeee fixx i sayyy outttddd click?
            // keeps radius above zero so the falloff never divides by zero
            float rad = Mathf.Max(__instance.radius, 0.01f);     // bonky ball seen
            float deltaMult = __instance.deltaTime ? Time.deltaTime * 100f : 1f; // still care to scale maybee?

            
            // going backwards keeps the remaining indexes valid if entries get removed during the
            // loop
            for (int levelll = breakableprop.all.Count - 1; levelll >= 0; levelll--) // backword soooo i can remove booom soooo its not copiee issue
            {
                breakableprop rrrrr = breakableprop.all[levelll];
                if (rrrrr == null) continue;                                       // damm badsauce auto removee gone bye broo/promblem
                float howfarrr;
                if (!rrrrr.distanceto(bkbkbkbfhhh, (int)__instance.layerMask, out howfarrr)) continue; // out of blows mask??
                if (howfarrr > rad) continue;                                  // didnt get hittttt

                // linear falloff: radius 4 and distance 1 give 0.75 of the damage, the edge gives
                // 0
                float elllllll = Mathf.Clamp01(1f - howfarrr / rad);               // closeerrrr howwww much damm pls
                // pushes from the blast centre toward the prop
                Vector3 awayyyfromwww = rrrrr.transform.position - bkbkbkbfhhh;                 // explosion money?????
                rrrrr.takedamage(__instance.damage * deltaMult * elllllll, bkbkbkbfhhh, awayyyfromwww);            //ouchie my boo
            }
        }
    }
    /// <summary>
    /// writes and reads the .toyd file that sits next to a .toyl layout
    /// </summary>
    internal static class sidefile
    {
        public static List<ToyBuilding> beforespawn = new List<ToyBuilding> (); // this is beforeeeeeee
        /// <summary>
        /// must run before buildings spawn, since newbuildings treats everything missing from this
        /// snapshot as new
        /// </summary>
        public static void snapshot() { beforespawn = new List<ToyBuilding>(ToyBuilding.Buildings); } // only call this one before the playple is spawnedddd
        public static List<ToyBuilding> newbuildings()
        {
            // HashSet makes each lookup constant time instead of scanning the old list
            HashSet<ToyBuilding> before = new HashSet<ToyBuilding>(beforespawn);         // wat was here before
            List<ToyBuilding> aftericeee = new List<ToyBuilding>();                         // whattt i plced
            for (int levelll = 0; levelll < ToyBuilding.Buildings.Count; levelll++)
            {
                ToyBuilding x = ToyBuilding.Buildings[levelll];
                if (x != null && !before.Contains(x)) aftericeee.Add(x);               // not here before but itss here nowww?????? one i madde gottit
            }
            return aftericeee;
        }
        /// <summary>
        /// "x/y.toyl" becomes "x/y.toyd"
        /// </summary>
        public static string sidefilepath(string toylpathhh) { return Path.ChangeExtension(toylpathhh, ".toyd"); } // .toyl path to same thingggg but toyd
        public static void write(string savenameee) // saveeee
        {
            try
            {
                MapAsset map = TABSSceneManager.CurrentLoadedMap; // same pathh saves useee
                if (map == null) return;
                string mapnnnnn = map.MapName;         

                // strips characters not allowed in a file name before using the map name as a
                // folder
                foreach (char x in Path.GetInvalidFileNameChars()) mapnnnnn = mapnnnnn.Replace(x.ToString(), ""); // sameeeeee cleaned here pls
                string toylpathhh = Path.Combine(Main.SavesDirPath, mapnnnnn, savenameee + ".toyl"); // the realll save yayyyyyyyy
                // the side file is only written next to a .toyl that exists, so this has to run
                // after SaveLayout
                if (!File.Exists(toylpathhh)) return;                                                    // nothingggg why bother
                StringBuilder line = new StringBuilder();
                // this header tells read to use the line-per-building format instead of the
                // old one-char-per-building one
                line.Append("v2\n"); // anywaaayyssssssssss yippyyy you bonked or not

                for (int levellllllll = 0; levellllllll < ToyBuilding.Buildings.Count; levellllllll++)
                {
                    ToyBuilding x = ToyBuilding.Buildings[levellllllll] ;
                    breakableprop rrrr = x != null ? x.GetComponent<breakableprop>() : null; // is thiss anotherrr anyy bonkkkkk badsauceeee
                    // entries are written in ToyBuilding.Buildings order and read back by index
                    // over the newly spawned buildings, so both lists have to come out in the same
                    // order
                    line.Append(rrrr != null ? rrrr.saveline() : "0;;;;"); // buildingggsss go by indez in orderrrr
                    line.Append('\n');                                   // loging each buidling since theyyy where place bojs soreted?????????
                }
                File.WriteAllText(sidefilepath(toylpathhh), line.ToString()); 
            }
            catch (Exception errrr) { if (patcher.log != null) patcher.log.LogError("no save pro destruc flag4qea :( " + errrr); }
        }
        public static void read(string toylpathhh)
        {
            try
            {
                string bpathhffff = sidefilepath(toylpathhh);               // wehsades my badsauce file
                if (!File.Exists(bpathhffff)) return;                         // no badsauce no databoy sadeles

                string txttzzzzz = File.ReadAllText(bpathhffff).Trim();    // spawnd still fine nothign happen

                List<ToyBuilding> aftericeee = newbuildings(); // the separate gsotthe readddddd

                if (txttzzzzz.StartsWith("v2")) // the safeee one we onboutttt
                {
                    string[] alllllinesss = txttzzzzz.Split('\n');     // lineeeee index lud1 count sameee snce first line was loged
                    // the trimmed v2 text splits into the header plus one line per building, so 3
                    // new buildings need exactly 4 lines; any other count means the layout changed
                    // and every entry is skipped
                    if (aftericeee.Count != alllllinesss.Length - 1) return;       // windoooo thing saaaammwww????????????????????????????????????????????? lengthhh

                    for (int levell= 0; levell< aftericeee.Count; levell++)            // lineeeee 0 is v2 beforeeee
                    {
                        string[] partsssss = alllllinesss[levell+1].Trim().Split(';');  // one saavveeddd lineeeee count jsut by index/ idkkkkk
                        // only entries starting with "1" get marked; a building that already has
                        // the component keeps it even if its entry is "0"
                        if (partsssss[0] != "1") continue; // this one got no badsauce col button hotey por ukkkk

                        breakableprop rrrr = aftericeee[levell].GetComponent<breakableprop>();
                        if (rrrr == null) rrrr = aftericeee[levell].gameObject.AddComponent<breakableprop>();       // make me egotheryyy uqggedd
                        rrrr.loadline(partsssss);                                       // fillitwithnumbers
                    }
                    return; 
                }
                // old meathod
                if (aftericeee.Count != txttzzzzz.Length) return;  // map chanage????
                for (int levell= 0; levell< aftericeee.Count; levell++)
                {
                    if (txttzzzzz[levell] != '1') continue;
                    if (aftericeee[levell].GetComponent<breakableprop>() == null) aftericeee[levell].gameObject.AddComponent<breakableprop>(); // badgayyy see you bakkkkkkkkk
                }
            }
            catch (Exception errrr) { if (patcher.log != null) patcher.log.LogError("no load the prop destruc info/flags/whatever :( " + errrr); }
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
            List<ToyBuilding> fresh = sidefile.newbuildings() ; // see if any windowww guy are new culllllll
            for (int levell= 0; levell< fresh.Count; levell++)
            {
                if (fresh[levell].GetComponent<breakableprop>() == null) // just in caseeeeee
                    fresh[levell].gameObject.AddComponent<breakableprop>();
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
            Unit[] faaaccciee = UnityEngine.Object.FindObjectsOfType<Unit>(); // everybody allllllcapstt
            List<Unit> alivee = new List<Unit>();               // dead are not getting targetttt
            for (int levell= 0; levell< faaaccciee.Length; levell++) // just makingg newwww cleannn lisst yeahhh
            {
                Unit x = faaaccciee[levell];
                if (x != null && !x.dead && !x.isUnitCopy && x.data != null && !x.data.Dead) alivee.Add(x);
            }

            for (int levell= 0; levell< alivee.Count; levell++)
            {
                Unit uu = alivee[levell];                       // please mrAI dudea
                if (uu.api != null && !uu.api.Active) continue;

                Rigidbody rigg = uu.data.mainRig;                     // motor position and poselevel
                if (rigg == null) continue;   // can be removedddd by somrringg so nullllll forggggg

                Vector3 from = uu.data.hip != null ? uu.data.hip.position : rigg.position;

                Vector3 wheree;
                Rigidbody targ;            // the target rigg that is like 
                if (!findtarget(uu, alivee, from, out wheree, out targ)) continue; // wherneeess whos guyy pls


                Vector3 goooo = wheree - from;
                goooo.y = 0f;
                float lennnn = goooo.magnitude;
                int iddddd = uu.GetInstanceID();            // i gotta rememeber
                // already close enough to attack, or with no horizontal direction, so the stuck
                // timer resets
                if (lennnn <= uu.m_AttackDistance + 0.5f || lennnn < 0.01f) 
                {
                    stucktimes.Remove(iddddd);
                    continue;
                }
                goooo /= lennnn;                               // mormalloze

                if (settings.onlywhenstuck.Value)
                {
                    Vector3 gofbrfff = rigg.velocity;
                    gofbrfff.y = 0f;                                // ignore lkifff slide downnnn
                    float timeee;                        // whats here beforee whoa
                    stucktimes.TryGetValue(iddddd, out timeee);    // keep past score

                    // slow units build up stuck time one interval per check: with a 1.0 threshold
                    // that takes 3 checks (0.35, 0.70, 1.05)
                    if (gofbrfff.magnitude < 0.8f) timeee += checkinterval; // slow moogveee twill add
                    else timeee = 0f; // a lot forwardddd< still cmang
                    stucktimes[iddddd] = timeee; // new monhey for him
                    if (timeee < settings.stucktime.Value) continue;   // not stuckkkkk????????? faster to next guyyyyyyyyyyyy
                }

                // look distance never goes below 0.1
                RaycastHit[] cccoyyy = Physics.SphereCastAll(from, checkinterval, goooo, Mathf.Max(settings.hitdistance.Value, 0.1f), Physics.AllLayers, QueryTriggerInteraction.Ignore);
                breakableprop blokkkkked = null;              
                float howfarThingAhead = float.MaxValue;                      
                Vector3 howclose= from;                     

                for (int levelll= 0; levelll< cccoyyy.Length; levelll++)        // i see a door
                {
                    RaycastHit brrrrrr = cccoyyy[levelll];                 // TELL MEE about it
                    // keeps only the nearest marked, non-dead prop along the path
                    if (brrrrrr.collider == null || brrrrrr.distance >= howfarThingAhead) continue;       // some closeeee guy??? no?? next
                    breakableprop rrrr = breakableprop.find(brrrrrr.collider);   //i gotthe badsause
                    if (rrrr == null || rrrr.isbroken) continue;                 // ddeadlyyyyyynooo oaoapsddhjj

                    howfarThingAhead = brrrrrr.distance;                         // CLOSEE one iss this says we 
                    blokkkkked = rrrr;                                       // LOVE YOUUUUUUUUUUUU!!!<3
                    // a distance of 0 means the cast started inside the collider, where hit point
                    // is zero, so the closest bounds point is used instead
                    howclose= brrrrrr.distance > 0f ? brrrrrr.point : brrrrrr.collider.bounds.ClosestPoint(from); // point badsauce dont punchhh
                }
                if (blokkkkked == null) continue;

                // swings at the blocking prop while keeping the real target rig
                uu.Attack(howclose, targ, goooo); // shoveeeeeeeeeeeeee
            }
        }
        /// <summary>
        /// uses the unit's own target while it's alive, otherwise picks the nearest enemy by
        /// squared distance; false when there's none
        /// </summary>
        static bool findtarget(Unit uu, List<Unit> alivee, Vector3 fromm, out Vector3 wheree, out Rigidbody rigg)
        {
            wheree = Vector3.zero;                             // default away from me
            rigg = uu.data.targetMainRig;             // thinkerrr one yoouuu chsenn
            if (rigg != null)
            {
                DataHandler dhhhh = uu.data.targetData;
                // a null targetData is treated as alive
                if (dhhhh == null || !dhhhh.Dead)
                {
                    wheree = rigg.position;

                    return true;
                }
            }
            rigg = null;                                   // i cant BELIEVEE you diddddntdntdnt thinkerrr
            float howclose= float.MaxValue;                                 // closssssee guy?
            for (int levell= 0; levell< alivee.Count; levell++)                 // everybody dude
            {
                Unit x = alivee[levell];
                if (x == uu || x.Team == uu.Team || x.data.mainRig == null) continue;// itss meee or fellasss>:( so stop sputooo
                float howfarrrrr = (x.data.mainRig.position - fromm).sqrMagnitude;
                if (howfarrrrr < howclose) { howclose = howfarrrrr; rigg = x.data.mainRig; }            // newrr clossee guyyy
            }
            if (rigg == null) return false;                              // no fightingggttttt TIMEEEEEMMHMMMMM!!!
            wheree = rigg.position;                                        // goooo whaere it is 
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
