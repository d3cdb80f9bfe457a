// Plays the host's part: the game with the other mod's window, the mod loader, and a user at the
// keyboard. Each line of standard input is typed into the search box (\b backspace, \n Enter,
// \e Escape) or, as ":pick N", picks entry N of the dropdown; what the user sees is printed after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CN_AllInOne;
using UCMSearch;
using UCU;
using UnityEngine;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- MODELS [NAMES]");
    return 2;
}
Host.Start(args[0], args.Length > 1 ? args[1] : null);
Console.WriteLine(Host.Describe());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.StartsWith(":pick ")) Host.Pick(int.Parse(line.Substring(6)));
    else Host.Type(line.Replace("\\b", "\b").Replace("\\n", "\n").Replace("\\e", "\u001b"));
    Console.WriteLine(Host.Describe());
}
return 0;

public static class Host
{
    // Fills the Chinese table from "English<TAB>Chinese" lines, opens the other mod's window with
    // the models, adds the plug-in to a GameObject as the loader does, and runs frames until the
    // search box is drawn.
    public static Main Start(string modelsPath, string namesPath)
    {
        if (namesPath != null)
        {
            foreach (string[] pair in File.ReadAllLines(namesPath).Select(l => l.Split('\t')).Where(p => p.Length == 2))
            {
                AllInOnePatchPlugin.Translations[pair[0]] = pair[1];
            }
        }
        Main ucm = Main.Open(File.ReadAllLines(modelsPath).Where(l => l.Length > 0).ToList());
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        for (int i = 0; i < 60 && GUI.Rects.Count == 0; i++) MonoBehaviour.RunFrame();
        return ucm;
    }

    // The box the last frame drew; empty when there was none.
    public static Rect Box => GUI.Rects.Count > 0 ? GUI.Rects[0] : new Rect();

    // A click into the box, the text typed in that same frame, then a few frames more.
    public static void Type(string text)
    {
        Input.Click(new Vector3(Box.center.x, Screen.height - Box.center.y, 0f));
        Input.inputString = text;
        Frames(4);
    }

    public static void Pick(int index)
    {
        Main.instance.dropdown.value = index;
        Frames(4);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) MonoBehaviour.RunFrame();
    }

    public static string Describe()
    {
        StringBuilder sb = new StringBuilder("box: " + (GUI.Labels.Count > 0 ? string.Join(" | ", GUI.Labels) : "(not drawn)") + "\n");
        List<UnityEngine.UI.Dropdown.OptionData> options = Main.instance.dropdown.options;
        for (int i = 0; i < options.Count; i++)
        {
            sb.Append(i == Main.instance.dropdown.value ? "  > " : "    ").Append(i).Append(' ').Append(options[i].text).Append('\n');
        }
        sb.Append("custombase: " + Main.custombase + "\n");
        return sb.Append("UpdateCustom applied: " + (Main.instance.applied ?? "(nothing)")).ToString();
    }
}
