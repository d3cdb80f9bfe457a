/*
 * Registers the plugin with BepInEx, binds every setting under the General section, and creates
 * one GameObject that survives scene loads and carries the dropdown search component. Other
 * classes read the static logger and config entries directly, so Awake binds them all before
 * adding that component. Logging goes through two helpers: LogInfo drops to debug level when
 * verbose logging is off, and LogWarn always logs at warning level.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace UCMSearch
{
    // UCM Model Search: adds a search box above UCM's "uc tools" menu that filters the
    // "LOAD THE UC!" custom base dropdown.
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("TotallyAccurateBattleSimulator.exe")]
    [BepInDependency("org.bepinex.plugins.UCM", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "obvotor.ucm.modelsearch";
        public const string PluginName = "UCM Model Search";
        public const string PluginVersion = "1.2.2";

        /// <summary>
        /// Assigned in Awake; LogInfo and LogWarn do nothing while it is still null.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Bound once in Awake and read through Value at each use rather than copied, so callers
        /// always see the entry's current value.
        /// </summary>
        internal static ConfigEntry<bool> CfgUcmDropdown;
        internal static ConfigEntry<bool> CfgAutoApply;
        internal static ConfigEntry<bool> CfgBilingual;
        internal static ConfigEntry<float> CfgUcmBoxWidth;
        internal static ConfigEntry<float> CfgUcmBoxHeight;
        internal static ConfigEntry<float> CfgUcmBoxGap;
        internal static ConfigEntry<bool> CfgVerbose;

        private void Awake()
        {
            Log = Logger;
            CfgUcmDropdown = Config.Bind("General", "SearchInUcmDropdown", true,
                "Add a search box above UCM's 'uc tools' window that filters the 'LOAD THE UC!' dropdown.");
            CfgAutoApply = Config.Bind("General", "AutoApplyWhenPicked", false,
                "When picking a model from the filtered UCM dropdown, immediately run UCM's 'update custom base' instead of waiting for you to click the toggle.");
            CfgBilingual = Config.Bind("General", "BilingualSearch", true,
                "Also match models by their Chinese names taken from the CN_AllInOne Chinese localization patch (CN_All.dll). English names keep working either way; with the patch missing this option does nothing.");
            CfgUcmBoxWidth = Config.Bind("General", "UcmSearchBoxWidth", 320f,
                "Width (in UI units) of the search box that sits above UCM's 'uc tools' window.");
            CfgUcmBoxHeight = Config.Bind("General", "UcmSearchBoxHeight", 30f,
                "Height (in UI units) of that search box.");
            CfgUcmBoxGap = Config.Bind("General", "UcmSearchBoxGap", 6f,
                "Gap (in UI units) between the search box and the top of UCM's 'uc tools' window.");
            CfgVerbose = Config.Bind("General", "VerboseLogging", true,
                "Log extra information to the BepInEx console/log file (useful when reporting a problem).");

            GameObject host = new GameObject("UCMSearch");
            // Keeps the host, and with it the search component, alive across scene loads, so it
            // can keep polling for the dropdown wherever it appears.
            DontDestroyOnLoad(host);
            host.AddComponent<UcmDropdownSearch>();

            // Starts the first load attempt early; if the table is not there yet, later searches
            // retry it, at most five attempts three seconds apart.
            if (CfgBilingual.Value) CnAliases.EnsureLoaded();

            LogInfo(PluginName + " " + PluginVersion + " loaded. Waiting for the game UI.");
        }

        internal static void LogInfo(string message)
        {
            if (Log == null) return;
            // Before CfgVerbose is bound it counts as verbose, so early messages still log at info
            // level.
            if (CfgVerbose != null && !CfgVerbose.Value) { Log.LogDebug(message); return; }
            Log.LogInfo(message);
        }

        internal static void LogWarn(string message)
        {
            if (Log != null) Log.LogWarning(message);
        }
    }
}
