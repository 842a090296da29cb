/*
 * Draws an in-game IMGUI window, shown only while the toybox window is active. It lets the player
 * turn a breakableprop component on or off for the selected ToyBuilding, edit that prop's values,
 * and edit global BepInEx config entries. OnGUI draws the window through drawmenu. Buttons and
 * toggles that add or remove components do not act at once: they store a delegate in
 * pendingaction, and Update runs it on the next frame and then clears it. While a text field whose
 * control name starts with "tbd_" has focus, game input is blocked and the menu hotkey is ignored.
 * Config edits set needsave, and Update saves the config file once no field is being typed in.
 */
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
        /// <summary>
        /// menushown is recomputed every Update from menuhidden and the toybox window's active
        /// state. menuhidden is flipped only by the menu hotkey.
        /// </summary>
        static bool menushown, menuhidden;
        static bool settingsopen, needsave;
        /// <summary>
        /// Holds at most one deferred action. A second button press in the same GUI pass replaces
        /// the first before Update runs it.
        /// </summary>
        static Action pendingaction;
        /// <summary>
        /// True while a "tbd_" text field has keyboard focus. OnGUI sets it and Update reads it.
        /// </summary>
        bool typing;
        /// <summary>
        /// Kept in GUI coordinates, with the origin at the top left. The height of 10 is only a
        /// start, because GUILayout.Window resizes the rect to fit its contents.
        /// </summary>
        static Rect menurect = new Rect(12f, 90f, 260f, 10f);
        /// <summary>
        /// Raw text per field id, so partial input such as "1." or "-" survives while the field is
        /// focused, even though it does not parse yet.
        /// </summary>
        static readonly Dictionary<string, string> typedtext = new Dictionary<string, string>();
        static readonly CultureInfo culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Flips the y of Input.mousePosition, whose origin is bottom left, into GUI space. For
        /// example, mouse y 1000 on a 1080-pixel-high screen becomes 80.
        /// </summary>
        public static bool mouseovermenu()
        {
            if (!menushown)
            {
                return false;
            }
            Vector3 mouse = Input.mousePosition;
            return menurect.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
        }

        void Update()
        {
            GameObject window = ToyWindowHandler.Window;
            menushown = !menuhidden && window != null && window.activeSelf;
            // Ignored while typing, so typing the hotkey's character into a field does not hide
            // the menu.
            if (!typing && Input.GetKeyDown(settings.menukey.Value))
            {
                menuhidden = !menuhidden;
            }
            if (pendingaction != null)
            {
                // The field is cleared before the call, so an action that throws is logged once
                // and not retried every frame.
                Action action = pendingaction;
                pendingaction = null;
                try { action(); }
                catch (Exception error)
                {
                    if (patcher.log != null) patcher.log.LogError("menu button did nto do the thing :( " + error);
                }
            }
            // If the menu disappears while a field is focused, OnGUI stops running and can never
            // release the input block, so it is released here.
            if (!menushown && typing)
            {
                typing = false;
                UIScreenInputBlocker.DoBlockInput(false);
            }
            // Saving waits until typing ends, so a run of keystrokes produces one save rather than
            // one per change.
            if (needsave && !typing)
            {
                needsave = false;
                if (settings.configfile != null) settings.configfile.Save();
            }
        }

        void OnApplicationQuit()
        {
            if (settings.configfile != null) settings.configfile.Save();
        }

        void OnGUI()
        {
            if (!menushown)
            {
                return;
            }
            Event current = Event.current;
            // Clicking outside the window drops keyboard focus, which then ends typing mode a few
            // lines below.
            if (current.type == EventType.MouseDown && !menurect.Contains(current.mousePosition))
            {
                GUI.FocusControl("");
            }
            // The returned rect carries both drag movement and the new layout height, so it is
            // written back every frame.
            menurect = GUILayout.Window(31501, menurect, drawmenu, "Nimbo's toybox prop destroy", GUILayout.Width(260f));
            // Keeps at least 60 pixels of width and 30 pixels of height on screen, so the title
            // bar can always be grabbed.
            menurect.x = Mathf.Clamp(menurect.x, 0f, Screen.width - 60f);
            menurect.y = Mathf.Clamp(menurect.y, 0f, Screen.height - 30f);
            string focused = GUI.GetNameOfFocusedControl();
            bool boxfocused = !string.IsNullOrEmpty(focused) && focused.StartsWith("tbd_");
            // DoBlockInput is called only when focus changes, not every frame.
            if (boxfocused != typing)
            {
                typing = boxfocused;
                UIScreenInputBlocker.DoBlockInput(boxfocused);
            }
        }

        static string textbox(string id, string current)
        {
            string controlname = "tbd_" + id;
            GUI.SetNextControlName(controlname);
            string txt;
            // The stored text is used only while this field has focus. Otherwise the field shows
            // the live value, so changes made elsewhere appear.
            if (!typedtext.TryGetValue(id, out txt) || GUI.GetNameOfFocusedControl() != controlname)
            {
                txt = current;
            }
            txt = GUILayout.TextField(txt, GUILayout.Width(70f));
            typedtext[id] = txt;
            return txt;
        }

        static bool tryparsefloat(string text, out float value)
        {
            // Turns a comma into a dot, so "2,5" parses as 2.5 under the invariant culture.
            return float.TryParse(text.Replace(',', '.'), NumberStyles.Float, culture, out value);
        }

        /// <summary>
        /// A negative value shows as a blank field, and clearing the field stores -1. Text that
        /// does not parse leaves the value alone. Parsed values are raised to min, for example min
        /// 1 and typed "0.5" gives 1, while the focused field still shows "0.5".
        /// </summary>
        static void floatrow(string label, string id, ref float value, float min)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(110f));
            string shown = value >= 0f ? value.ToString("0.##", culture) : "";
            string newtxt = textbox(id, shown);
            if (newtxt != shown)
            {
                if (newtxt.Trim().Length == 0)
                {
                    value = -1f;
                }
                else
                {
                    float parsed;
                    if (tryparsefloat(newtxt, out parsed))
                    {
                        value = Mathf.Max(parsed, min);
                    }
                }
            }
            GUILayout.EndHorizontal();
        }

        static void introw(string label, string id, ref int value, int min)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(110f));
            // Any value below min shows as blank, and an empty field stores -1, which is itself
            // below every min passed in this file.
            string shown = value >= min ? value.ToString(culture) : "";
            string newtxt = textbox(id, shown);
            if (newtxt != shown)
            {
                if (newtxt.Trim().Length == 0)
                {
                    value = -1;
                }
                else
                {
                    int parsed;
                    if (int.TryParse(newtxt, NumberStyles.Integer, culture, out parsed))
                    {
                        value = Mathf.Max(parsed, min);
                    }
                }
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Unlike floatrow, an empty or unparseable entry leaves the config value unchanged. Only a
        /// successful parse marks the config for saving.
        /// </summary>
        static void globalfloatrow(string label, string id, BepInEx.Configuration.ConfigEntry<float> entry, float min)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(150f));
            string shown = entry.Value.ToString("0.##", culture);
            string newtxt = textbox(id, shown);
            float parsed;
            if (newtxt != shown && tryparsefloat(newtxt, out parsed))
            {
                entry.Value = Mathf.Max(parsed, min);
                needsave = true;
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Integer version of globalfloatrow. A parsed number is raised to min, for example min 1
        /// and typed "0" stores 1.
        /// </summary>
        static void globalintrow(string label, string id, BepInEx.Configuration.ConfigEntry<int> entry, int min)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(150f));
            string shown = entry.Value.ToString(culture);
            string newtxt = textbox(id, shown);
            int parsed;
            if (newtxt != shown && int.TryParse(newtxt, NumberStyles.Integer, culture, out parsed))
            {
                entry.Value = Mathf.Max(parsed, min);
                needsave = true;
            }
            GUILayout.EndHorizontal();
        }

        static void globalboolrow(string label, BepInEx.Configuration.ConfigEntry<bool> entry)
        {
            bool on = GUILayout.Toggle(entry.Value, label);
            if (on != entry.Value)
            {
                entry.Value = on;
                needsave = true;
            }
        }

        /// <summary>
        /// Window callback. It is re-run by GUILayout for each GUI event, so it must not change
        /// components directly, which is why every add or remove goes through pendingaction.
        /// </summary>
        void drawmenu(int windowid)
        {
            Transform selected = ToyWindowHandler.Selected;
            ToyBuilding building = selected != null ? selected.GetComponent<ToyBuilding>() : null;
            breakableprop prop = selected != null ? selected.GetComponent<breakableprop>() : null;
            if (building == null)
            {
                GUILayout.Label("Select a prop... foollll");
            }
            else
            {
                bool marked = prop != null;
                bool mark = GUILayout.Toggle(marked, "Enable prop destruct");
                if (mark != marked)
                {
                    // The GameObject is captured so the deferred delegate can check that it still
                    // exists a frame later.
                    GameObject obj = selected.gameObject;
                    if (mark)
                    {
                        pendingaction = delegate
                        {
                            // Checks again before adding, in case a component appeared between the
                            // click and the next Update.
                            if (obj != null && obj.GetComponent<breakableprop>() == null) obj.AddComponent<breakableprop>();
                        };
                    }
                    else
                    {
                        pendingaction = delegate
                        {
                            if (obj != null)
                            {
                                breakableprop component = obj.GetComponent<breakableprop>();
                                if (component != null) UnityEngine.Object.DestroyImmediate(component);
                            }
                        };
                    }
                }
                if (prop != null)
                {
                    floatrow("Strength", "pstr", ref prop.strength, 1f);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Break style", GUILayout.Width(110f));
                    // Index 0 is Global, 1 is Material and 2 is Random.
                    prop.breakstyle = GUILayout.SelectionGrid(prop.breakstyle, new[] { "Global", "Material", "Random" }, 3);
                    GUILayout.EndHorizontal();
                    floatrow("Debris time", "pbit", ref prop.debristime, 0f);
                    introw("Pieces", "pcnt", ref prop.piececount, 1);
                    if (GUILayout.Button("Copy to same"))
                    {
                        // The prop and its path are captured now, because the selection may change
                        // before the action runs.
                        breakableprop source = prop;
                        string path = building.path;
                        pendingaction = delegate { copytosame(source, path); };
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
                // Any stored value other than "Random" is shown as Material, and choosing Material
                // writes "Material" back.
                int picked = GUILayout.SelectionGrid(settings.breakstyle.Value == "Random" ? 1 : 0, new[] { "Material", "Random" }, 2);
                string newstyle = (picked == 1) ? "Random" : "Material";
                if (newstyle != settings.breakstyle.Value)
                {
                    settings.breakstyle.Value = newstyle;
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
            // Only the top 22-pixel title strip drags the window, so clicks in the body still
            // reach its controls.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 22f));
        }

        static void allon()
        {
            // Adds the component only to buildings that lack one, so running it twice adds no
            // duplicates.
            for (int i = 0; i < ToyBuilding.Buildings.Count; i++)
            {
                ToyBuilding building = ToyBuilding.Buildings[i];
                if (building != null && building.GetComponent<breakableprop>() == null)
                {
                    building.gameObject.AddComponent<breakableprop>();
                }
            }
        }

        static void alloff()
        {
            // DestroyImmediate removes each component at once rather than at the end of the frame.
            for (int i = 0; i < ToyBuilding.Buildings.Count; i++)
            {
                ToyBuilding building = ToyBuilding.Buildings[i];
                breakableprop component = building != null ? building.GetComponent<breakableprop>() : null;
                if (component != null)
                {
                    UnityEngine.Object.DestroyImmediate(component);
                }
            }
        }

        /// <summary>
        /// For every building whose path equals the source's path, adds a breakableprop if missing
        /// and copies the source's settings into it. The source itself is skipped, so it is not
        /// copied onto itself.
        /// </summary>
        static void copytosame(breakableprop source, string path)
        {
            if (source == null)
            {
                return;
            }
            for (int i = 0; i < ToyBuilding.Buildings.Count; i++)
            {
                ToyBuilding building = ToyBuilding.Buildings[i];
                if (building == null || building.path != path) continue;
                breakableprop component = building.GetComponent<breakableprop>();
                if (component == null) component = building.gameObject.AddComponent<breakableprop>();
                if (component != source)
                {
                    component.copysettings(source);
                }
            }
        }
    }
}
