/*
 * Polls every half second until it finds the custom base Dropdown under the UCMUI(Clone) object,
 * then runs one cycle per frame: TickOverlay places the box above the dropdown's parent window and
 * reads keys, and SyncOptions compares the dropdown's options with what Apply last wrote. A
 * mismatch means something else rebuilt the list, so that list becomes the new master and the
 * current query is reapplied over it. Apply rewrites the options, keeps the pick where it can and
 * pushes the picked name into UCU.Main's custombase field by reflection; Buttons("UpdateCustom")
 * is invoked only with AutoApplyWhenPicked on, after Enter or a pick in the dropdown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace UCMSearch
{
    // UCM lists every 3D model in its "LOAD THE UC!" dropdown. This component finds that
    // dropdown, keeps a copy of its full list and rewrites the options from the typed query.
    internal class UcmDropdownSearch : SearchOverlay
    {
        /// <summary>
        /// Placeholder option for an empty result; it is skipped by the Status count, by Commit and
        /// by every custombase write.
        /// </summary>
        private const string NoMatchText = "-- no match --";
        private const float ScanInterval = 0.5f;

        private Transform _ucmRoot;
        private Dropdown _dropdown;
        private Canvas _canvas;

        private readonly List<string> _master = new List<string>();   // pristine model list
        private readonly List<string> _lastApplied = new List<string>(); // last model list written into the dropdown
        private readonly List<string> _scratch = new List<string>();  // rebuilt by Snapshot()
        private readonly List<string> _filtered = new List<string>(); // what the dropdown currently shows

        private string _appliedQuery;
        /// <summary>
        /// Index Apply last set or SyncOptions last saw; a different dropdown value means the user
        /// picked an entry.
        /// </summary>
        private int _lastSyncedValue = -1;
        private float _nextScan;
        private Vector2 _lastLoggedSize;

        private void Update()
        {
            try
            {
                if (!Plugin.CfgUcmDropdown.Value) return;

                // Unity's null check is also true for destroyed objects, so a rebuilt UI sends
                // this back to scanning.
                if (_dropdown == null)
                {
                    if (Time.unscaledTime < _nextScan) return;
                    // Throttles the scan to one try per half second while the UI is absent.
                    _nextScan = Time.unscaledTime + ScanInterval;
                    EnsureUi();

                    if (_dropdown == null) return;
                }

                TickOverlay();
                // While the box has no place, for example with the window hidden, options are
                // neither synced nor filtered.
                if (!BoxValid) return;

                SyncOptions();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("[UCM search] " + e);
            }
        }

        private void OnGUI()
        {
            if (!Plugin.CfgUcmDropdown.Value) return;
            DrawOverlay();
        }

        private void EnsureUi()
        {
            if (_ucmRoot == null)
            {
                // GameObject.Find only returns active objects, so this waits until the UI is
                // shown.
                GameObject found = GameObject.Find("UCMUI(Clone)");
                if (found == null) return;
                _ucmRoot = found.transform;
                Plugin.LogInfo("[UCM] UCM UI found");
            }

            if (_dropdown == null)
            {
                Transform t = UiFactory.FindDeep(_ucmRoot, "custombasedropdown");
                if (t == null) return;
                _dropdown = t.GetComponent<Dropdown>();
                if (_dropdown == null) return;
                // The canvas picks the camera ScreenRectOf uses for this dropdown's window.
                _canvas = _dropdown.GetComponentInParent<Canvas>();
                Plugin.LogInfo("[UCM] custom base dropdown located");
            }
        }

        protected override string Hint { get { return "Search Base"; } }
        protected override string Status
        {
            get
            {
                int matches = 0;
                for (int i = 0; i < _filtered.Count; i++) if (_filtered[i] != NoMatchText) matches++;
                // Reads like "12/340": real matches over the full list; blank until a list is
                // captured.
                return (_master.Count > 0) ? (matches + "/" + _master.Count) : string.Empty;
            }
        }

        protected override bool ComputeBox(out Rect rect)
        {
            rect = new Rect();
            if (_dropdown == null) return false;

            // The box floats in the gap above the dropdown's parent window.
            RectTransform parentRt = _dropdown.transform.parent as RectTransform;
            if (parentRt == null || !parentRt.gameObject.activeInHierarchy) return false;

            Rect pr;
            float scale;
            if (!ScreenRectOf(parentRt, _canvas, out pr, out scale)) return false;

            // Configured width times the canvas scale, at least 160 and at most the window width:
            // 320 at scale 1.5 is 480, cut to 400 for a 400 px window.
            float width = Mathf.Clamp(Plugin.CfgUcmBoxWidth.Value * scale, 160f, Mathf.Max(160f, pr.width));
            float height = Mathf.Max(22f, Plugin.CfgUcmBoxHeight.Value * scale);
            float boxGap = Mathf.Max(2f, Plugin.CfgUcmBoxGap.Value * scale);

            float sx = Mathf.Clamp(pr.center.x - width * 0.5f, 0f, Mathf.Max(0f, Screen.width - width));
            // Centred over the window and sitting gap plus height above its top edge, then kept on
            // screen: window top 200, gap 9, height 45 gives y 146.
            float sy = Mathf.Clamp(pr.y - boxGap - height, 0f, Mathf.Max(0f, Screen.height - height));

            rect = new Rect(sx, sy, width, height);

            Vector2 dims = new Vector2(width, height);
            // Logs only when the size changes, not every frame.
            if (dims != _lastLoggedSize)
            {
                _lastLoggedSize = dims;
                Plugin.LogInfo(string.Format("[UCM] search box above the window at ({0:F0},{1:F0}) size {2:F0}x{3:F0} px (scale {4:F2})", sx, sy, width, height, scale));
            }
            return true;
        }

        protected override void ApplyQuery(string query)
        {
            Apply(query);
        }

        /// <summary>
        /// Enter takes the first real match, not the entry currently selected.
        /// </summary>
        protected override void Commit()
        {
            string current = null;
            for (int i = 0; i < _filtered.Count; i++)
            {
                if (_filtered[i] != NoMatchText) { current = _filtered[i]; break; }
            }
            if (current == null) return;
            SetCustomBase(current);
            if (Plugin.CfgAutoApply.Value) InvokeUpdateCustomBase();
        }

        // UCM or other mods may rewrite the dropdown's options at any time, so detect that from the outside.
        private void SyncOptions()
        {
            // Returns _scratch itself, refilled in place.
            List<string> current = Snapshot(_dropdown, _scratch);
            // After Apply the options equal _lastApplied, so any difference, including the very
            // first look when nothing has been applied yet, means the list came from elsewhere and
            // is taken as the new master.
            if (!SameList(current, _lastApplied))
            {
                _master.Clear();
                _master.AddRange(current);
                _appliedQuery = null; // re-apply the current filter over the fresh list
                Plugin.LogInfo("[UCM] custom base dropdown has " + _master.Count + " entries");
            }

            // Runs after a new master or a typed change; the pick check waits for the next frame.
            if (_appliedQuery != Query) { Apply(Query); return; }

            // A value Apply did not set itself is a pick made in the dropdown; only with
            // auto-apply on is it written to the game.
            if (_dropdown.value != _lastSyncedValue)
            {
                _lastSyncedValue = _dropdown.value;
                string chosen = SelectedText();
                if (Plugin.CfgAutoApply.Value && !string.IsNullOrEmpty(chosen) && chosen != NoMatchText)
                {
                    SetCustomBase(chosen);
                    InvokeUpdateCustomBase();
                }
            }
        }

        // A match means: the lower-cased model name, plus its Chinese form when the CN_AllInOne patch
        // is installed, satisfies every word of the query.
        private void Apply(string query)
        {
            // Recorded before the early return, so an empty master is not refiltered every frame;
            // a new master clears it again.
            _appliedQuery = query;
            if (_dropdown == null || _master.Count == 0) return;

            List<string> words = UiFactory.SplitQuery(query);

            _filtered.Clear();
            if (words.Count == 0)
            {
                _filtered.AddRange(_master);
            }
            else
            {
                for (int i = 0; i < _master.Count; i++)
                {
                    if (_master[i] == NoMatchText) continue;
                    // Lower-cased copy; the Chinese aliases get appended to it so words in either
                    // language can match.
                    string haystack = _master[i].ToLowerInvariant();
                    if (Plugin.CfgBilingual.Value) haystack = CnAliases.WithAliases(haystack, _master[i]);
                    if (UiFactory.Matches(words, haystack)) _filtered.Add(_master[i]);
                }
            }

            // The dropdown is never left empty.
            if (_filtered.Count == 0) _filtered.Add(NoMatchText);

            string previous = SelectedText();
            // With the placeholder selected, the last name sent to the game is the pick to
            // restore.
            if (previous == NoMatchText) previous = _lastSetBase;

            _dropdown.ClearOptions();
            _dropdown.AddOptions(_filtered);

            // Keeps the current pick (the last real one while the placeholder shows) if it
            // survives the filter; otherwise the first entry is selected.
            int idx = (previous != null) ? _filtered.IndexOf(previous) : -1;
            if (idx < 0) idx = 0;
            _dropdown.value = idx;
            _dropdown.RefreshShownValue();
            // Marks this programmatic selection as seen, so SyncOptions does not treat it as a
            // user pick and auto-apply it.
            _lastSyncedValue = idx;

            // The placeholder is no model, so the game's base keeps its last real name.
            if (_filtered[idx] != NoMatchText) SetCustomBase(_filtered[idx]);

            // Remembered so the next SyncOptions recognises its own write and keeps the master.
            _lastApplied.Clear();
            _lastApplied.AddRange(_filtered);

            // A lone placeholder is reported as 0 options.
            Plugin.LogInfo("[UCM] filter '" + query + "' -> " + ((_filtered.Count == 1 && _filtered[0] == NoMatchText) ? 0 : _filtered.Count) + " option(s)");
        }

        private string SelectedText()
        {
            if (_dropdown == null) return null;
            List<Dropdown.OptionData> opts = _dropdown.options;
            int i = _dropdown.value;
            // Null for an empty list or an out-of-range index.
            if (opts == null || i < 0 || i >= opts.Count) return null;
            return opts[i].text;
        }

        private static List<string> Snapshot(Dropdown dropdown, List<string> into)
        {
            into.Clear();
            if (dropdown == null || dropdown.options == null) return into;
            for (int i = 0; i < dropdown.options.Count; i++) into.Add(dropdown.options[i].text);
            return into;
        }

        /// <summary>
        /// Order-sensitive and ordinal, so a reorder or a case change alone counts as a rewrite.
        /// </summary>
        private static bool SameList(List<string> a, List<string> b)
        {
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++)
            {
                if (!string.Equals(a[i], b[i], StringComparison.Ordinal)) return false;
            }
            return true;
        }

        // ------------------------------------------------------------------
        // UCM game interaction (reflection to avoid a hard compile dependency).
        // UCU.Main: static field "custombase", static field "instance", and
        // Buttons(string) which applies the picked base for "UpdateCustom".
        // ------------------------------------------------------------------
        private static Type _mainType;
        private static FieldInfo _customBaseField;
        private static FieldInfo _instanceField;
        private static MethodInfo _buttonsMethod;
        private static bool _reflectionResolved;

        private static void ResolveReflection()
        {
            if (_reflectionResolved) return;
            // Set first, so a failed lookup is not retried; any member left null turns the calls
            // below into no-ops.
            _reflectionResolved = true;
            try
            {
                _mainType = AccessTools.TypeByName("UCU.Main");
                if (_mainType == null) { Plugin.LogWarn("[UCM] type UCU.Main not found - base sync disabled"); return; }
                _customBaseField = AccessTools.Field(_mainType, "custombase");
                _instanceField = AccessTools.Field(_mainType, "instance");
                _buttonsMethod = AccessTools.Method(_mainType, "Buttons", new Type[] { typeof(string) });
            }
            catch (Exception e) { Plugin.LogWarn("[UCM] reflection setup failed: " + e.Message); }
        }

        private static string _lastSetBase;

        private static void SetCustomBase(string modelName)
        {
            // The cached name is static and updated even when the field is missing; Apply also
            // reads it to restore the last real pick.
            if (modelName == _lastSetBase) return;
            _lastSetBase = modelName;
            ResolveReflection();
            if (_customBaseField == null) return;
            try { _customBaseField.SetValue(null, modelName); }
            catch (Exception e) { Plugin.LogWarn("[UCM] could not set custombase: " + e.Message); }
        }

        private static void InvokeUpdateCustomBase()
        {
            ResolveReflection();
            // Both are needed, and a null instance skips the call.
            if (_buttonsMethod == null || _instanceField == null) return;
            try
            {
                object instance = _instanceField.GetValue(null);
                if (instance == null) return;
                _buttonsMethod.Invoke(instance, new object[] { "UpdateCustom" });
                Plugin.LogInfo("[UCM] applied the picked model");
            }
            catch (Exception e) { Plugin.LogWarn("[UCM] could not apply the picked model: " + e.Message); }
        }
    }
}
