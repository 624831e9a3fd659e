/*
 * Compares the Crystal report files of a directory against standard report lists kept in the
 * ReportCache folder beside the program. A directory cache hashes each top-level .rpt file with
 * MD5. A standard cache is read from a text file named for the database level, or from E10.txt,
 * and marks which lines belong to the current patch level. Compare reports each directory file
 * that the standard list names but whose hash matches no current line. It calls the file a Version
 * difference when the hash matches an older line, and Modified otherwise. The difference record
 * and report style kinds are declared here as well.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Report
{
    /// <summary>
    /// The report files of a directory, or the standard report files of an ERP version, by name and MD5.
    /// </summary>
    public class ReportFileCache
    {
        #region Private Fields

        private readonly List<CachedFile> _files = new List<CachedFile>();

        #endregion Private Fields

        #region Constructors

        private ReportFileCache()
        {
        }

        public ReportFileCache(string directory)
        {
            foreach (string file in Directory.GetFiles(directory, "*.rpt", SearchOption.TopDirectoryOnly))
            {
                // ToHexString writes uppercase hex, and SameContent ignores case, so a standard
                // list written in lowercase hex still matches.
                _files.Add(new CachedFile { FileName = Path.GetFileName(file), Md5 = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))) });
            }
        }

        #endregion Constructors

        #region Public Methods

        public static ReportFileCache LoadForE10()
        {
            // With a null patch level, every line of the E10 list counts as current.
            return Read("E10.txt", null);
        }

        public static ReportFileCache Load(string dbLevel, string patchLevel)
        {
            return Read(dbLevel + ".txt", patchLevel);
        }

        /// <summary>
        /// The files of this cache that the standard cache names and that differ from its current version.
        /// </summary>
        public List<ReportDifference> Compare(ReportFileCache standard)
        {
            var differences = new List<ReportDifference>();
            foreach (CachedFile file in _files)
            {
                List<CachedFile> lines = standard._files.Where(s => s.FileName.Equals(file.FileName, StringComparison.OrdinalIgnoreCase)).ToList();
                // Files the standard list doesn't name are skipped, and so are files whose hash
                // matches a current line. For example, a file matching only a line of an older
                // patch level becomes Version, while a file matching no line at all becomes
                // Modified.
                if (lines.Count == 0 || lines.Any(s => s.Current && s.SameContent(file)))
                {
                    continue;
                }
                differences.Add(new ReportDifference
                {
                    FileName = file.FileName,
                    Difference = lines.Any(s => s.SameContent(file)) ? ReportDifference.DifferenceType.Version : ReportDifference.DifferenceType.Modified
                });
            }
            return differences;
        }

        #endregion Public Methods

        #region Private Methods

        // one line a standard file: <patch level>|<md5>|<file name>; current when patchLevel is null or the line's
        private static ReportFileCache Read(string cacheFile, string patchLevel)
        {
            var cache = new ReportFileCache();
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ReportCache", cacheFile)))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] parts = line.Split('|');
                cache._files.Add(new CachedFile { FileName = parts[2], Md5 = parts[1], Current = patchLevel == null || parts[0] == patchLevel });
            }
            return cache;
        }

        #endregion Private Methods

        private class CachedFile
        {
            public string FileName { get; set; }

            public string Md5 { get; set; }

            public bool Current { get; set; }

            public bool SameContent(CachedFile other)
            {
                return Md5.Equals(other.Md5, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public class ReportDifference
    {
        public enum DifferenceType
        {
            Modified,
            Version
        }

        public string FileName { get; set; }

        public DifferenceType Difference { get; set; }
    }

    public enum ReportStyleType
    {
        SSRS,
        Crystal
    }
}
