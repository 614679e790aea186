/*
 * Walks up a path's parents and returns the first one that exists, or a null or empty result when
 * none is left.
 */
using System.IO;

namespace EasyFirewall.Helpers
{
    public static class PathHelper
    {
        public static string GetExistingParentDirectory(string path)
        {
            var parentDir = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(parentDir) || Directory.Exists(parentDir))
                return parentDir;

            return GetExistingParentDirectory(parentDir);
        }
    }
}
