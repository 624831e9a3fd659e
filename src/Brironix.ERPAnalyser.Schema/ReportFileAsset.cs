/*
 * Describes one report file: its name, path, cloud folder category and folder. It also holds
 * Crystal analysis figures that mirror those of CrystalReportAnalysis one for one.
 */
#region Using Directives

using System.IO;

using Brironix.ERPAnalyser.Core;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Schema
{
    public class ReportFileAsset
    {
        #region Public Properties

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public CloudFolderCategoryType Category { get; set; }

        public string Folder { get; set; }

        public int NumDatabaseLinks { get; set; }

        public int NumFormula { get; set; }

        public int NumGroups { get; set; }

        public int NumNonStandardConnections { get; set; }

        public int NumParameterFields { get; set; }

        public string RecordSelectionFormula { get; set; }

        public int NumTables { get; set; }

        public bool AnalysisPerformed { get; set; }

        #endregion Public Properties

        #region Public Methods

        public static ReportFileAsset CreateFileAsset(string path, CloudFolderCategoryType category, string folder)
        {
            // Only the location fields are set here, with FileName taken as the last segment of
            // path. The counts stay zero and AnalysisPerformed stays false until assigned.
            return new ReportFileAsset { FileName = Path.GetFileName(path), FilePath = path, Category = category, Folder = folder };
        }

        #endregion Public Methods
    }
}
