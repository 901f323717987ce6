/*
 * Copies and deletes directory trees recursively, and File.Copy overwrites existing files.
 * CopyContentToDirectory merges a source into an existing destination: it overwrites top-level
 * files and replaces each matching subdirectory whole. Destination files with no source
 * counterpart stay at the top level only. DeleteDirectory swallows errors.
 */
using System.IO;

namespace OddishClientLib.Util.DirectoryFile
{
    public class DirectoryUtil
    {
        /// <summary>
        /// Copies recursively and overwrites files. Destination must have no trailing separator.
        /// Any exception stops the copy and is thrown to the caller, as the copy may be
        /// partial.
        /// </summary>
        public static void CopyDirectory(string source, string destination)
        {
            try
            {
                // A missing source copies nothing and raises nothing.
                if (Directory.Exists(source))
                {
                    if (!Directory.Exists(destination))
                    {
                        Directory.CreateDirectory(destination);
                    }
                    string[] files = Directory.GetFiles(source);
                    foreach (var t in files)
                        File.Copy(t, destination + t.Substring(t.LastIndexOf(Path.DirectorySeparatorChar)), true);
                    string[] dirs = Directory.GetDirectories(source);
                    foreach (var t in dirs)
                        CopyDirectory(t, destination + t.Substring(t.LastIndexOf(Path.DirectorySeparatorChar)));
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public static void CopyContentToDirectory(string source, string destination)
        {
            // Top-level files are copied straight into destination, so that directory must already
            // exist.
            string[] files = Directory.GetFiles(source);
            foreach (var t in files)
                File.Copy(t, destination + t.Substring(t.LastIndexOf(Path.DirectorySeparatorChar)), true);
            string[] dirs = Directory.GetDirectories(source);
            foreach (var t in dirs)
            {
                // Deleting first clears stale files out of each subdirectory before the copy.
                DeleteDirectory(destination + t.Substring(t.LastIndexOf(Path.DirectorySeparatorChar)));
                CopyDirectory(t, destination + t.Substring(t.LastIndexOf(Path.DirectorySeparatorChar)));
            }
        }

        /// <summary>
        /// Deletes files first, then subdirectories depth-first, then the emptied directory. Any
        /// exception ends the work silently and can leave part of the tree behind.
        /// </summary>
        public static void DeleteDirectory(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    foreach (var t in Directory.GetFiles(dir))
                    {
                        File.Delete(t);
                    }
                    foreach (var t in Directory.GetDirectories(dir))
                    {
                        DeleteDirectory(t);
                    }
                    Directory.Delete(dir);
                }
            }
            catch
            {
            }
        }
    }
}
