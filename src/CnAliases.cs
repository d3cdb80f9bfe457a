using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UCMSearch
{
    // Nothing is translated here. The English->Chinese table is read from the CN_AllInOne Chinese
    // localization plugin, if it is loaded, by reflection. The plugin type's static field is tried
    // first, then the data type's GetTranslations() method. Assemblies whose name contains "CN" are
    // searched before all others.
    internal static class CnAliases
    {
        private const string PluginTypeName = "CN_AllInOne.AllInOnePatchPlugin";
        private const string DataTypeName = "CN_AllInOne.TranslationData";
        private const string FieldName = "Translations";
        private const string MethodName = "GetTranslations";

        private static bool _resolved;
        private static bool _warned;
        private static DateTime _nextAttempt = DateTime.MinValue;
        private static int _attempts;

        private static Dictionary<string, string> _exact;          // verbatim English text -> Chinese
        private static Dictionary<string, string> _normalized;     // letters/digits only (matches game names)

        internal static int Count => _normalized == null ? 0 : _normalized.Count;

        // Retries a few times, a few seconds apart, until the table is available.
        internal static void EnsureLoaded()
        {
            // Once the table has loaded, every later call returns here, so the lookups never
            // rebuild it and later changes to the source table are not seen.
            if (_resolved) return;
            // Throttle: with the attempt stamp set three seconds ahead, calls made every frame
            // cost only a clock read between tries.
            if (DateTime.UtcNow < _nextAttempt) return;
            // After five failed tries, at least about twelve seconds apart in all, the search
            // stays English-only for the rest of the session.
            if (_attempts >= 5) return;
            _attempts++;
            _nextAttempt = DateTime.UtcNow.AddSeconds(3);

            try
            {
                // An empty table counts as "not ready yet" and uses up a try, the same as a
                // missing one.
                IDictionary dict = ReadTable();
                if (dict == null || dict.Count == 0)
                {
                    if (!_warned)
                    {
                        // Logged once only, so the retries do not repeat the message.
                        _warned = true;
                        Plugin.LogInfo("[CN] no Chinese translation table yet - search stays English only for now");
                    }
                    return;
                }

                _exact = new Dictionary<string, string>(StringComparer.Ordinal);
                _normalized = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (DictionaryEntry e in dict)
                {
                    string en = e.Key as string;
                    string zh = e.Value as string;
                    if (string.IsNullOrEmpty(en) || string.IsNullOrEmpty(zh)) continue;
                    // On duplicate keys the first entry seen wins, in both maps.
                    if (!_exact.ContainsKey(en)) _exact[en] = zh;
                    string norm = Normalize(en);
                    // Keys with no letters or digits normalize to empty and are dropped, because
                    // every such key would collide.
                    if (norm.Length > 0 && !_normalized.ContainsKey(norm)) _normalized[norm] = zh;
                }

                // Set only after both maps are fully built; an exception above leaves _resolved
                // false so a later try can run.
                _resolved = true;
                Plugin.LogInfo("[CN] Chinese aliases loaded: " + _normalized.Count + " keys (" + dict.Count + " raw entries)");
            }
            catch (Exception ex)
            {
                Plugin.LogWarn("[CN] could not read the Chinese translation table: " + ex.Message);
            }
        }

        // The two supported shapes: the plugin's static field first, then the data type's method.
        private static IDictionary ReadTable()
        {
            Type pluginType = FindType(PluginTypeName);
            if (pluginType != null)
            {
                // Public or private static field; if it is present but empty, the method route
                // below is still tried.
                FieldInfo fi = pluginType.GetField(FieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (fi != null)
                {
                    IDictionary d = fi.GetValue(null) as IDictionary;
                    if (d != null && d.Count > 0) return d;
                }
            }

            Type dataType = FindType(DataTypeName);
            if (dataType != null)
            {
                MethodInfo mi = dataType.GetMethod(MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null);
                // A non-dictionary return value casts to null and counts as "no table".
                if (mi != null) return mi.Invoke(null, null) as IDictionary;
            }
            return null;
        }

        // Scans already-loaded assemblies for the type. Assemblies whose NAME contains "CN" go first,
        // then the full scan as a fallback. Never let a weird assembly nuke the rest of the scan.
        private static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            try
            {
                Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < all.Length; i++)
                {
                    Assembly asm = all[i];
                    // Any assembly whose name cannot be read is skipped, so one bad assembly does
                    // not end the search.
                    if (ReferenceEquals(asm, null)) continue;
                    string name;
                    try { name = asm.GetName().Name; } catch { continue; }
                    // Case-insensitive, so a name like "cn_all" is matched too. This pass only
                    // reorders the search; the second loop still covers every assembly.
                    if (name == null || name.IndexOf("CN", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    Type t = TryGetType(asm, fullName);
                    if (t != null) return t;
                }
                for (int i = 0; i < all.Length; i++)
                {
                    Type t = TryGetType(all[i], fullName);
                    if (t != null) return t;
                }
            }
            catch { }
            return null;
        }

        private static Type TryGetType(Assembly assembly, string fullName)
        {
            if (ReferenceEquals(assembly, null)) return null;
            // throwOnError is false, so a missing type gives null. Load failures inside the
            // assembly are swallowed here.
            try { return assembly.GetType(fullName, false); }
            catch { return null; }
        }

        // Upper-case letters and digits only, so "Rat Wizard", "rat_wizard" and "RatWizard" line up.
        private static string Normalize(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Upper-case invariant folding keeps the key the same on every OS culture. For
                // example "rat_wizard 2" gives "RATWIZARD2".
                if (char.IsLetterOrDigit(c)) sb.Append(char.ToUpperInvariant(c));
            }
            return sb.ToString();
        }

        // Exact text first, then a normalized lookup. Null when there is no alias.
        internal static string ChineseFor(string english)
        {
            EnsureLoaded();
            if (string.IsNullOrEmpty(english)) return null;
            string zh;
            if (_exact != null && _exact.TryGetValue(english, out zh)) return zh;
            // Fallback for names that differ only in spacing, punctuation or case, e.g. "Rat
            // Wizard" against the key "RatWizard".
            if (_normalized != null && _normalized.TryGetValue(Normalize(english), out zh)) return zh;
            return null;
        }

        // Appends the Chinese aliases of the given candidate names to an already-normalized haystack,
        // space separated. A no-op when the patch table is not available, so English matching never breaks.
        internal static string WithAliases(string haystack, params string[] candidates)
        {
            if (candidates == null || candidates.Length == 0) return haystack;
            EnsureLoaded();
            // Both maps are null until the table has loaded, so an unavailable table adds nothing.
            if (_normalized == null && _exact == null) return haystack;
            for (int i = 0; i < candidates.Length; i++)
            {
                string zh = ChineseFor(candidates[i]);
                // Lower-cased so it lines up with the lower-cased haystack that the query words
                // are tested against.
                if (!string.IsNullOrEmpty(zh)) haystack = haystack + " " + zh.ToLowerInvariant();
            }
            return haystack;
        }
    }
}
