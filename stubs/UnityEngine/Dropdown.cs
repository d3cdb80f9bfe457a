// Stand-in for the Unity engine's UI dropdown, not Unity itself: its option list and selected index.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Dropdown : MonoBehaviour
    {
        private int _value;

        public List<OptionData> options { get; } = new List<OptionData>();

        // Stays within the options; ignored while there are none.
        public int value
        {
            get { return _value; }
            set { if (options.Count > 0) _value = Math.Max(0, Math.Min(value, options.Count - 1)); }
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string text in texts) options.Add(new OptionData(text));
        }

        // Nothing is rendered, so there is no caption to refresh.
        public void RefreshShownValue() { }

        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
    }
}
