/*
 * Extracts a zip archive into a folder one entry at a time, building each entry's target path from
 * the folder's full path and turning any failure, including a rejected entry path, into an
 * ApplicationException that wraps the original.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Alririo.CareCenter.ACCUtilities
{
    public class UnZipper
    {
        /// <summary>
        /// Extracts every entry under the folder, replacing files already there. Throws
        /// ApplicationException when the archive cannot be extracted.
        /// </summary>
        public static void UnZipTo(string zipFile, string folder)
        {
            try
            {
                string root = Path.GetFullPath(folder);
                using (ZipArchive archive = ZipFile.OpenRead(zipFile))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                        // The combined path is normalised first, so ".." segments are resolved
                        // before this case-insensitive prefix test against the root.
                        if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                            throw new IOException("Entry outside target folder: " + entry.FullName);
                        // Directory entries have an empty Name; they only create the folder.
                        if (entry.Name.Length == 0)
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        // Parent folders are created first, since ExtractToFile does not create
                        // them.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("UnZipTo failed: " + zipFile, ex);
            }
        }
    }
}
