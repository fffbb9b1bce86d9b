using System;
using System.Collections.Generic;

namespace SolbeTec.Resources.Prefabs
{
    /// <summary>
    /// Orders prefab package versions ("1.0.2") by their numbers, part by part: "1.10" after "1.9"; a missing part
    /// counts as 0, so "1.0" equals "1.0.0".
    /// </summary>
    public sealed class VersionComparer : IComparer<string>
    {
        public static readonly VersionComparer Instance = new VersionComparer();

        public int Compare(string _a, string _b)
        {
            string[] a = (_a ?? string.Empty).Split('.'), b = (_b ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                long x = i < a.Length && long.TryParse(a[i], out long pa) ? pa : 0;
                long y = i < b.Length && long.TryParse(b[i], out long pb) ? pb : 0;
                if (x != y)
                    return x.CompareTo(y);
            }
            return 0;
        }
    }
}
