// Stand-in for the other mod (namespace UCU), not that mod itself: its window "UCMUI(Clone)" with the
// model dropdown "custombasedropdown", and the members the plug-in reaches by reflection. Models are
// names only; applying one records it and prints a line.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UCU
{
    public class Main : MonoBehaviour
    {
        public static string custombase;
        public static Main instance;

        // The stand-in's own, for a host: the base the last "UpdateCustom" applied, the window, and
        // its dropdown.
        public string applied;
        public RectTransform window;
        public Dropdown dropdown;

        // Opens the window on a screen-space overlay canvas: 600 x 400 px in the middle of the
        // screen at a canvas scale of 1, its dropdown filled with the models.
        public static Main Open(List<string> models)
        {
            GameObject root = new GameObject("UCMUI(Clone)", typeof(Canvas));
            instance = root.AddComponent<Main>();
            GameObject window = new GameObject("uc tools", typeof(RectTransform));
            window.transform.SetParent(root.transform);
            instance.window = (RectTransform)window.transform;
            instance.window.SetScreenRect(new Rect((Screen.width - 600) / 2f, (Screen.height - 400) / 2f, 600f, 400f), 1f);
            GameObject list = new GameObject("custombasedropdown", typeof(RectTransform), typeof(Dropdown));
            list.transform.SetParent(window.transform);
            instance.dropdown = list.GetComponent<Dropdown>();
            instance.SetModels(models);
            return instance;
        }

        // Writes a new list into the dropdown, as the mod does when it reloads its models.
        public void SetModels(List<string> models)
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(models);
        }

        public void ShowWindow(bool shown) { window.gameObject.SetActive(shown); }

        // "UpdateCustom" applies the current custombase, as the mod's own button does.
        public void Buttons(string button)
        {
            if (button != "UpdateCustom") return;
            applied = custombase;
            Console.WriteLine("[UCU] applied custom base: " + applied);
        }
    }
}
