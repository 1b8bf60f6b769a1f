/*
 * Path helpers: one makes sure a file's folder exists, and the others join path parts into one
 * absolute, normalised path.
 */
using System.IO;

namespace MelvoRio.CantWaitToLearn.FileSystem.Util
{
    public static class FileSystemUtils
    {
        public static void EnsureDirectoryToFilePathExists(this string filePath)
        {
            // A bare file name gives an empty directory name, which Directory.CreateDirectory
            // rejects by throwing.
            var directoryName = Path.GetDirectoryName(filePath);
            Directory.CreateDirectory(directoryName);
        }

        public static string GetFullPathFromCombinedPaths(string path1, string path2)
        {
            return Path.GetFullPath(Path.Combine(path1, path2));
        }
        
        public static string GetFullPathFromCombinedPaths(string path1, string path2, string path3)
        {
            return Path.GetFullPath(Path.Combine(path1, path2, path3));
        }
    }
}
