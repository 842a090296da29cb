using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx;
using HarmonyLib;
using ToyBox;
using UnityEngine;

namespace explodingtoysarefun
{
    enum breakmode { random, bymaterial }

    sealed class propmenu : MonoBehaviour
    {
        static bool menushown, menuhidden;
        static bool settingsopen, needsave;
        static Action pendingaction;
        bool typing;
        static Rect menurect = new Rect(12f, 90f, 260f, 10f);
        static readonly Dictionary<string, string> typedtext = new Dictionary<string, string>();
        static readonly CultureInfo culture = CultureInfo.InvariantCulture;

        public static bool mouseovermenu()
        {
            if (!menushown)
            {
                return false;
            }
            Vector3 idkk = Input.mousePosition;
            // Input.mousePosition has its origin at the bottom left, while GUI rects use the top
            // left, so y is flipped.
            return menurect.Contains(new Vector2(idkk.x, Screen.height - idkk.y));
        }

        void Update()
        {
            GameObject wiii = ToyWindowHandler.Window;
            menushown = !menuhidden && wiii != null && wiii.activeSelf;
            if (!typing && Input.GetKeyDown(settings.menukey.Value))
            {
                menuhidden = !menuhidden;
            }
            // Only one action is kept per frame, so a second click before Update runs replaces the
            // first. The slot is cleared before invoking, so an action that throws is logged and
            // not retried.
            if (pendingaction != null)
            {
                Action dooo = pendingaction;
                pendingaction = null;
                try { dooo(); }
                catch (Exception ohno)
                {
                    if (patcher.log != null) patcher.log.LogError("menu button did nto do the thing :( " + ohno);
                }
            }
            // OnGUI stops running once the menu closes, so a focused box could never release the
            // input block. It is released here instead.
            if (!menushown && typing)
            {
                typing = false;
                UIScreenInputBlocker.DoBlockInput(false);
            }
            if (needsave && !typing)
            {
                needsave = false;
                if (settings.configfile != null) settings.configfile.Save();
            }
        }

        void OnApplicationQuit()
        {
            // A change made while a box still had focus has not been saved by Update yet, so the
            // config is written on quit.
            if (settings.configfile != null) settings.configfile.Save();
        }

        void OnGUI()
        {
            if (!menushown)
            {
                return;
            }
            Event fggh = Event.current;
            // A click outside the window clears focus, which ends typing and unblocks game input.
            if (fggh.type == EventType.MouseDown && !menurect.Contains(fggh.mousePosition))
            {
                GUI.FocusControl("");
            }
            menurect = GUILayout.Window(31501, menurect, drawmenu, "Nimbo's toybox prop destroy", GUILayout.Width(260f));
            // The clamp keeps at least 60 by 30 pixels of the window on screen so it can still be
            // dragged back.
            menurect.x = Mathf.Clamp(menurect.x, 0f, Screen.width - 60f);
            menurect.y = Mathf.Clamp(menurect.y, 0f, Screen.height - 30f);
            string qwer = GUI.GetNameOfFocusedControl();
            bool atyou = !string.IsNullOrEmpty(qwer) && qwer.StartsWith("tbd_");
            if (atyou != typing)
            {
                typing = atyou;
                UIScreenInputBlocker.DoBlockInput(atyou);
            }
        }

        static string textbox(string idd, string currr)
        {
            // The "tbd_" prefix is how OnGUI detects that a text box has focus, which blocks game
            // input and the menu hotkey.
            string cname = "tbd_" + idd;
            GUI.SetNextControlName(cname);
            string txt;
            // While this box has focus, the user's own text is kept, so partial input such as "1."
            // is not replaced by the reformatted value on every repaint. Once focus leaves, the
            // box shows the current value again.
            if (!typedtext.TryGetValue(idd, out txt) || GUI.GetNameOfFocusedControl() != cname)
            {
                txt = currr;
            }
            txt = GUILayout.TextField(txt, GUILayout.Width(70f));
            typedtext[idd] = txt;
            return txt;
        }

        static bool tryparsefloat(string txtt, out float vvv)
        {
            // The comma becomes a period, so "1,5" parses as 1.5 under the invariant culture.
            return float.TryParse(txtt.Replace(',', '.'), NumberStyles.Float, culture, out vvv);
        }

        static void floatrow(string labelll, string idd, ref float valll, float minnn)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(labelll, GUILayout.Width(110f));
            // A negative value shows as an empty box. Clearing the box stores -1, and unparsable
            // text leaves the value unchanged. Input below the minimum is raised to it: typing 0.5
            // for Strength gives 1.
            string shown = valll >= 0f ? valll.ToString("0.##", culture) : "";
            string newtxt = textbox(idd, shown);
            if (newtxt != shown)
            {
                if (newtxt.Trim().Length == 0)
                {
                    valll = -1f;
                }
                else
                {
                    float gotit;
                    if (tryparsefloat(newtxt, out gotit))
                    {
                        valll = Mathf.Max(gotit, minnn);
                    }
                }
            }
            GUILayout.EndHorizontal();
        }

        static void introw(string labelll, string idd, ref int valll, int minnn)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(labelll, GUILayout.Width(110f));
            // Values below the minimum, including the -1 stored by clearing, show as an empty box.
            string shown = valll >= minnn ? valll.ToString(culture) : "";
            string newtxt = textbox(idd, shown);
            if (newtxt != shown)
            {
                if (newtxt.Trim().Length == 0)
                {
                    valll = -1;
                }
                else
                {
                    int gotit;
                    if (int.TryParse(newtxt, NumberStyles.Integer, culture, out gotit))
                    {
                        valll = Mathf.Max(gotit, minnn);
                    }
                }
            }
            GUILayout.EndHorizontal();
        }

        static void globalfloatrow(string labelll, string idd, BepInEx.Configuration.ConfigEntry<float> eee, float minnn)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(labelll, GUILayout.Width(150f));
            string shown = eee.Value.ToString("0.##", culture);
            string newtxt = textbox(idd, shown);
            float gotit;
            // Global values have no empty state. Empty or unparsable text fails to parse and keeps
            // the current value.
            if (newtxt != shown && tryparsefloat(newtxt, out gotit))
            {
                eee.Value = Mathf.Max(gotit, minnn);
                // The save is only flagged here. Update writes the file once typing ends, not on
                // every keystroke.
                needsave = true;
            }
            GUILayout.EndHorizontal();
        }

        static void globalintrow(string labelll, string idd, BepInEx.Configuration.ConfigEntry<int> eee, int minnn)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(labelll, GUILayout.Width(150f));
            string shown = eee.Value.ToString(culture);
            string newtxt = textbox(idd, shown);
            int gotit;
            if (newtxt != shown && int.TryParse(newtxt, NumberStyles.Integer, culture, out gotit))
            {
                eee.Value = Mathf.Max(gotit, minnn);
                needsave = true;
            }
            GUILayout.EndHorizontal();
        }

        static void globalboolrow(string labelll, BepInEx.Configuration.ConfigEntry<bool> eee)
        {
            bool neww = GUILayout.Toggle(eee.Value, labelll);
            if (neww != eee.Value)
            {
                eee.Value = neww;
                needsave = true;
            }
        }

        void drawmenu(int winidd)
        {
            Transform who = ToyWindowHandler.Selected;
            ToyBuilding spott = who != null ? who.GetComponent<ToyBuilding>() : null;
            breakableprop kapow = who != null ? who.GetComponent<breakableprop>() : null;
            if (spott == null)
            {
                GUILayout.Label("Select a prop... foollll");
            }
            else
            {
                bool was = kapow != null;
                bool gonn = GUILayout.Toggle(was, "Enable prop destruct");
                if (gonn != was)
                {
                    // The GameObject is captured rather than the selection because the selection
                    // can change before the deferred action runs. The null check also covers an
                    // object destroyed in the meantime.
                    GameObject gobb = who.gameObject;
                    if (gonn)
                    {
                        // Adding or removing components is deferred to Update because OnGUI runs
                        // more than once per frame (layout, then repaint), and both passes must
                        // see the same set of controls.
                        pendingaction = delegate
                        {
                            if (gobb != null && gobb.GetComponent<breakableprop>() == null) gobb.AddComponent<breakableprop>();
                        };
                    }
                    else
                    {
                        pendingaction = delegate
                        {
                            if (gobb != null)
                            {
                                breakableprop comm = gobb.GetComponent<breakableprop>();
                                // DestroyImmediate makes the removal visible to GetComponent in
                                // the same frame, so a repeated toggle or "All on" does not still
                                // see the old component.
                                if (comm != null) UnityEngine.Object.DestroyImmediate(comm);
                            }
                        };
                    }
                }
                if (kapow != null)
                {
                    floatrow("Strength", "pstr", ref kapow.strength, 1f);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Break style", GUILayout.Width(110f));
                    // The stored index maps 0 to Global, 1 to Material and 2 to Random.
                    int when = GUILayout.SelectionGrid(kapow.breakstyle, new[] { "Global", "Material", "Random" }, 3);
                    if (when != kapow.breakstyle)
                    {
                        kapow.breakstyle = when;
                    }
                    GUILayout.EndHorizontal();
                    floatrow("Debris time", "pbit", ref kapow.debristime, 0f);
                    introw("Pieces", "pcnt", ref kapow.piececount, 1);
                    if (GUILayout.Button("Copy to same"))
                    {
                        breakableprop srcc = kapow;
                        string pathh = spott.path;
                        pendingaction = delegate { copytosame(srcc, pathh); };
                    }
                }
            }

            GUILayout.Space(6f);
            globalboolrow("New props start on", settings.newpropsstarton);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("All on")) pendingaction = allon;
            if (GUILayout.Button("All off")) pendingaction = alloff;
            GUILayout.EndHorizontal();

            settingsopen = GUILayout.Toggle(settingsopen, "Settings", GUI.skin.button);
            if (settingsopen)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Break style", GUILayout.Width(150f));
                // Any stored value other than "Random" is shown as Material. Picking Material then
                // writes "Material" over it.
                int qq = GUILayout.SelectionGrid(settings.breakstyle.Value == "Random" ? 1 : 0, new[] { "Material", "Random" }, 2);
                string newq = (qq == 1) ? "Random" : "Material";
                if (newq != settings.breakstyle.Value)
                {
                    settings.breakstyle.Value = newq;
                    needsave = true;
                }
                GUILayout.EndHorizontal();
                globalfloatrow("Prop strength", "gstr", settings.propstrength, 1f);
                globalboolrow("Size health", settings.sizehealth);
                globalfloatrow("Damage mult", "gmul", settings.damagemult, 0.01f);
                globalfloatrow("Weak hit ignore", "gweak", settings.weakhitignore, 0f);
                globalintrow("Pieces", "gcnt", settings.randompieces, 1);
                globalfloatrow("Debris time", "gbit", settings.debristime, 0f);
                globalfloatrow("Debris fast", "gyeet", settings.debrisspeed, 0f);
                globalintrow("Debris limit", "gcap", settings.debrislimit, 1);
                globalboolrow("Pathfinding props break", settings.pathfindingpropsbreak);
                globalboolrow("Units hit props", settings.unitshitprops);
                globalfloatrow("Hit dist", "gbrch", settings.hitdistance, 0.1f);
                globalboolrow("Only when stuck", settings.onlywhenstuck);
                globalfloatrow("Stuck time", "gstk", settings.stucktime, 0f);
            }
            // Only the top 22 pixels, the title bar, act as the drag handle, so clicks on the
            // controls below are not taken as drags.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 22f));
        }

        static void allon()
        {
            for (int iii = 0; iii < ToyBuilding.Buildings.Count; iii++)
            {
                ToyBuilding bb = ToyBuilding.Buildings[iii];
                if (bb != null && bb.GetComponent<breakableprop>() == null)
                {
                    bb.gameObject.AddComponent<breakableprop>();
                }
            }
        }

        static void alloff()
        {
            for (int iii = 0; iii < ToyBuilding.Buildings.Count; iii++)
            {
                ToyBuilding bb = ToyBuilding.Buildings[iii];
                breakableprop comm = bb != null ? bb.GetComponent<breakableprop>() : null;
                if (comm != null)
                {
                    UnityEngine.Object.DestroyImmediate(comm);
                }
            }
        }

        static void copytosame(breakableprop srcc, string pathh)
        {
            if (srcc == null)
            {
                return;
            }
            for (int iii = 0; iii < ToyBuilding.Buildings.Count; iii++)
            {
                ToyBuilding bb = ToyBuilding.Buildings[iii];
                // Props are matched by path. A matching prop without the component gets one, and
                // the source itself is skipped.
                if (bb == null || bb.path != pathh) continue;
                breakableprop comm = bb.GetComponent<breakableprop>();
                if (comm == null) comm = bb.gameObject.AddComponent<breakableprop>();
                if (comm != srcc)
                {
                    comm.copysettings(srcc);
                }
            }
        }
    }
}
