// Stand-in for the Chinese patch plug-in, not that plug-in itself: only its English-to-Chinese
// table, empty until its host fills it.
using System.Collections.Generic;

namespace CN_AllInOne
{
    public class AllInOnePatchPlugin
    {
        public static Dictionary<string, string> Translations = new Dictionary<string, string>();
    }
}
