/*
 * Drives the plug-in through the same Host the example uses and checks what a user would see: the
 * box's rect and labels, the dropdown's options and value, Main.custombase, what UpdateCustom
 * applied, and the log. The static fields load everything once, in textual order, so Log must
 * exist before Ucm calls Load. xUnit builds a new instance for each test, and its constructor puts
 * back the window, the list, the settings and an empty query. GUI.Rects and GUI.Labels hold only
 * the last frame, so each check comes after a frame has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UCU;
using UnityEngine;
using Xunit;

namespace UCMSearch.Tests
{
    // The plug-in is loaded once, as the example loads it (the other mod's window from models.txt,
    // the Chinese table from names-zh.tsv, UcmSearchBoxWidth = 400 from the cfg file); each test
    // starts from the full list, an empty query and the default settings and layout.
    public class JobTests
    {
        private static readonly StringWriter Log = new StringWriter();
        private static readonly List<string> Models = File.ReadAllLines("models.txt").ToList();
        private static readonly Rect Window = new Rect(660f, 340f, 600f, 400f); // Y up: its top is at GUI y 340
        /// <summary>
        /// A copy of the load's log, kept because the constructor clears Log before every test.
        /// </summary>
        private static string _loadLog;
        private static readonly Main Ucm = Load();

        private static Main Load()
        {
            Directory.CreateDirectory("BepInEx/config");
            // Written before Host.Start because the plug-in's base class reads its cfg file while
            // it is being constructed.
            File.WriteAllText("BepInEx/config/" + Plugin.PluginGuid + ".cfg", "[General]\nUcmSearchBoxWidth = 400\n");
            Console.SetOut(Log);
            Main ucm = Host.Start("models.txt", "names-zh.tsv");
            _loadLog = Log.ToString();
            return ucm;
        }

        public JobTests()
        {
            Ucm.ShowWindow(true);
            // Earlier tests move the window, change its scale or hide it, so its place at scale 1
            // is set again here.
            Ucm.window.SetScreenRect(Window, 1f);
            Ucm.SetModels(Models);
            Plugin.CfgUcmDropdown.Value = true;
            Plugin.CfgAutoApply.Value = false;
            Plugin.CfgVerbose.Value = true;
            // This frame redraws the box at the reset layout. Type clicks at the centre of the
            // last drawn box, so without this frame the click could miss. The Escape then clears
            // any query left by an earlier test.
            Host.Frames(1);
            Host.Type("\u001b");
            Ucm.applied = null;
            Log.GetStringBuilder().Clear();
        }

        private static List<string> Shown => Ucm.dropdown.options.Select(o => o.text).ToList();

        [Fact]
        public void Load_BindsTheCfg_HostsTheSearch_ReadsTheChineseTable_AndSaysSo()
        {
            Assert.Equal(400f, Plugin.CfgUcmBoxWidth.Value);
            Assert.NotNull(GameObject.Find("UCMSearch").GetComponent<UcmDropdownSearch>());
            // names-zh.tsv is expected to hold six English keys.
            Assert.Contains("[CN] Chinese aliases loaded: 6 keys", _loadLog);
            Assert.Contains("[Info:UCM Model Search] UCM Model Search 1.2.2 loaded. Waiting for the game UI.", _loadLog);
        }

        [Fact]
        public void Place_TheBoxIsCentredAboveTheWindow()
        {
            // Width 400 from the cfg, centred on the window: 660 + 600/2 - 400/2 = 760. Its bottom
            // sits 6 px above the window's top at GUI y 340, so y = 340 - 6 - 30 = 304.
            Assert.Equal(new Rect(760f, 304f, 400f, 30f), Host.Box);
        }

        [Fact]
        public void Place_FollowsTheCanvasScale_StaysOnScreen_AndGoesWithTheHiddenWindow()
        {
            // Scale 2, the window's top 20 px below the screen's top: 800 x 60 px with a 12 px gap
            // would start above the screen.
            Ucm.window.SetScreenRect(new Rect(100f, 660f, 1000f, 400f), 2f);
            Host.Frames(1);
            Host.Type("rat");
            // Everything doubles at scale 2. x = 100 + 1000/2 - 800/2 = 200. The window's top is
            // at GUI y 1080 - 1060 = 20, so y would be 20 - 12 - 60 = -52, and it is held at 0.
            Assert.Equal(new Rect(200f, 0f, 800f, 60f), Host.Box);

            Ucm.ShowWindow(false);
            Host.Frames(1);
            Assert.Empty(GUI.Rects);
            Ucm.ShowWindow(true);
            Input.inputString = " king"; // focus was dropped, so this goes nowhere
            Host.Frames(1);
            Assert.Equal(new[] { "rat", "2/8" }, GUI.Labels);
        }

        [Fact]
        public void Draw_HintWhileEmpty_TextCompositionAndBlinkingCaretWhileFocused_Status()
        {
            Assert.Equal(new[] { "Search Base", "8/8" }, GUI.Labels);
            Input.compositionString = "鼠";
            Host.Type("rat");
            Assert.Equal(new[] { "rat鼠", "2/8" }, GUI.Labels);
            // 90 frames are 1.5 s of unscaled time. The box draws 2 textures, or 3 while the caret
            // is on, so seeing both counts means the caret blinked.
            List<int> drawn = Enumerable.Range(0, 90).Select(_ => { Host.Frames(1); return GUI.Rects.Count; }).ToList();
            Input.compositionString = string.Empty;
            Assert.Equal(new[] { 2, 3 }, drawn.Distinct().OrderBy(n => n));
        }

        [Fact]
        public void Type_KeepsModelsHoldingEveryWord_InAnyCase_AndFollowsWithCustomBase()
        {
            Host.Type("RAT king");
            Assert.Equal(new[] { "Rat King" }, Shown);
            Assert.Equal("Rat King", Main.custombase);
            // Four backspaces take off "king" and leave the trailing space, which the label keeps.
            Host.Type("\b\b\b\b");
            Assert.Equal(new[] { "Rat Wizard", "Rat King" }, Shown);
            Assert.Equal(new[] { "RAT ", "2/8" }, GUI.Labels);

            // A click away from the box drops focus, so the "x" in the next frame is not typed.
            Input.Click(new Vector3(0f, 0f, 0f));
            Host.Frames(1);
            Input.inputString = "x";
            Host.Frames(1);
            Assert.Equal(new[] { "RAT ", "2/8" }, GUI.Labels);
        }

        [Fact]
        public void Type_NoMatchShowsThePlaceholderAndZero_KeepsCustomBase_AndEnterThenAppliesNothing()
        {
            Plugin.CfgAutoApply.Value = true;
            Host.Type("ninja");
            // Typed in two steps so that "ninja" alone first moves custombase to Ninja. The
            // placeholder that follows leaves it unchanged.
            Host.Type(" zzz");
            Assert.Equal(new[] { "-- no match --" }, Shown);
            Assert.Equal(new[] { "ninja zzz", "0/8" }, GUI.Labels);
            Assert.Equal("Ninja", Main.custombase);
            Host.Type("\n");
            Assert.Null(Ucm.applied);
            Host.Type("\u001b");
            // Escape restores the full list with the selection on the model that custombase names.
            Assert.Equal("Ninja", Shown[Ucm.dropdown.value]);
            Assert.Equal("Ninja", Main.custombase);
        }

        [Fact]
        public void Type_KeepsTheCurrentPickWhenItSurvives()
        {
            // Entry 4 of the full list is Skeleton Warrior. It survives the filter and moves to
            // index 1.
            Host.Pick(4);
            Host.Type("skeleton");
            Assert.Equal(new[] { "Skeleton Archer", "Skeleton Warrior" }, Shown);
            Assert.Equal(1, Ucm.dropdown.value);
            Assert.Equal("Skeleton Warrior", Main.custombase);
        }

        [Fact]
        public void Escape_AsCharacterOrAsKey_ClearsTheQueryAndRestoresTheFullList()
        {
            // The Escape clears "rat", and the "wiz" after it in the same frame is expected to go
            // nowhere.
            Host.Type("rat\u001bwiz");
            Assert.Equal(Models, Shown);
            Assert.Equal(new[] { "Search Base", "8/8" }, GUI.Labels);

            Host.Type("rat");
            Input.PressKey(KeyCode.Escape);
            Host.Frames(1);
            Assert.Equal(Models, Shown);
            Assert.Equal(new[] { "Search Base", "8/8" }, GUI.Labels);
        }

        [Fact]
        public void Enter_AppliesTheFirstRealMatch_NotTheHighlightedOne()
        {
            Plugin.CfgAutoApply.Value = true;
            Host.Type("skeleton");
            // Highlights Skeleton Warrior, yet Enter applies the first real match.
            Host.Pick(1);
            Host.Type("\n");
            Assert.Equal("Skeleton Archer", Main.custombase);
            Assert.Equal("Skeleton Archer", Ucm.applied);
        }

        [Fact]
        public void Pick_InTheDropdown_AppliesOnlyWithAutoApply()
        {
            Host.Pick(5);
            Assert.Null(Ucm.applied);
            Plugin.CfgAutoApply.Value = true;
            Host.Pick(6);
            Assert.Equal("Ninja", Main.custombase);
            Assert.Equal("Ninja", Ucm.applied);
        }

        [Fact]
        public void OutsideRewrite_BecomesTheFullList_AndTheQueryIsAppliedAgain()
        {
            Host.Type("rat");
            // Written from outside, as the mod does on a reload. The next frame takes it as the
            // new full list and filters it again by "rat".
            Ucm.SetModels(new List<string> { "Rat Rogue", "Knight", "Pirate Rat" });
            Host.Frames(1);
            Assert.Equal(new[] { "Rat Rogue", "Pirate Rat" }, Shown);
            Assert.Equal(new[] { "rat", "2/3" }, GUI.Labels);
        }

        [Fact]
        public void Chinese_FindsByTheExactName_AndByTheLettersAndDigitsKey()
        {
            Host.Type("骑士");
            Assert.Equal(new[] { "Knight" }, Shown);
            Host.Type("\u001b");
            Host.Type("巫师"); // "Rat Wizard" is listed under the key "RatWizard"
            Assert.Equal(new[] { "Rat Wizard" }, Shown);
        }

        [Fact]
        public void Settings_VerboseOffLogsInfoAtDebug_SearchOffHidesTheBoxAndStopsFiltering()
        {
            Plugin.CfgVerbose.Value = false;
            Host.Type("ninja");
            // With verbose off, the filter's info line is logged at Debug level instead.
            Assert.Contains("[Debug:UCM Model Search] [UCM] filter 'ninja' -> 1 option(s)", Log.ToString());

            Plugin.CfgUcmDropdown.Value = false;
            Ucm.SetModels(Models);
            Host.Frames(2);
            Assert.Empty(GUI.Rects);
            Assert.Equal(Models, Shown);
        }
    }
}
