using System;
using System.Collections.Generic;
using UnityEngine;

namespace UCMSearch
{
    // Finds parts of the other mod's UI, and splits and matches the typed query.
    internal static class UiFactory
    {
        // Depth-first: the first transform of that name among the children, their children, and
        // so on. Null when there is none.
        internal static Transform FindDeep(Transform root, string name)
        {
            if (root == null) return null;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (child.name == name) return child;
                Transform found = FindDeep(child, name);
                if (found != null) return found;
            }
            return null;
        }

        // Lower-cased, because the haystacks they are tested against are lower-cased too. An empty
        // or blank query gives no words.
        internal static List<string> SplitQuery(string query)
        {
            List<string> words = new List<string>();
            if (string.IsNullOrEmpty(query)) return words;
            foreach (string word in query.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                words.Add(word.ToLowerInvariant());
            }
            return words;
        }

        // True when the haystack holds every word.
        internal static bool Matches(List<string> words, string haystack)
        {
            for (int i = 0; i < words.Count; i++)
            {
                if (haystack.IndexOf(words[i], StringComparison.Ordinal) < 0) return false;
            }
            return true;
        }
    }
}
