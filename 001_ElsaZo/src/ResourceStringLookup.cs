using System;

namespace ElsaZo
{
    /// <summary>
    /// Stand-in: the strings behind these ids are hidden and not part of this code. It decodes
    /// nothing and holds none of them; every lookup throws, so the array and branch output that
    /// needs them stops here.
    /// </summary>
    public static class ResourceStringLookup
    {
        public static string GetString(int id)
        {
            throw new InvalidOperationException($"resource string {id} is hidden and not available");
        }
    }
}
