/*
 * Loads a Crystal report through the engine and counts its tables, table links, formulas, groups,
 * parameters and tables whose logon names a server. The counts are summed over the main report
 * and, when asked, each of its subreports. Only the main report's record selection formula is
 * kept. The document is closed in a finally block once loaded, even if counting throws.
 */
#region Using Directives

using System.Linq;

using CrystalDecisions.CrystalReports.Engine;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Report
{
    /// <summary>
    /// What a Crystal report holds, read through the Crystal Reports engine.
    /// </summary>
    public class CrystalReportAnalysis
    {
        #region Public Properties

        public int NumTables { get; set; }

        public int NumDatabaseLinks { get; set; }

        public int NumFormula { get; set; }

        public int NumGroups { get; set; }

        public int NumParameterFields { get; set; }

        public int NumNonStandardConnections { get; set; }

        public string RecordSelectionFormula { get; set; }

        #endregion Public Properties

        #region Public Methods

        public static CrystalReportAnalysis Analyse(string path, bool includeSubreports)
        {
            var document = new ReportDocument();
            document.Load(path);
            try
            {
                var analysis = new CrystalReportAnalysis { RecordSelectionFormula = document.RecordSelectionFormula };
                analysis.Add(document);
                if (includeSubreports)
                {
                    foreach (ReportDocument subreport in document.Subreports)
                    {
                        analysis.Add(subreport);
                    }
                }
                return analysis;
            }
            finally
            {
                document.Close();
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Adds to the totals rather than setting them, so calling it for the main report and then
        /// each subreport accumulates one combined count.
        /// </summary>
        private void Add(ReportDocument document)
        {
            NumTables += document.Database.Tables.Count;
            NumDatabaseLinks += document.Database.Links.Count;
            NumFormula += document.DataDefinition.FormulaFields.Count;
            NumGroups += document.DataDefinition.Groups.Count;
            NumParameterFields += document.DataDefinition.ParameterFields.Count;
            // A table counts only when its server name is neither null nor empty; for example,
            // three tables with one naming a server adds 1.
            NumNonStandardConnections += document.Database.Tables.Cast<Table>().Count(t => !string.IsNullOrEmpty(t.LogOnInfo.ConnectionInfo.ServerName));
        }

        #endregion Private Methods
    }
}
