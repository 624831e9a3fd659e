/*
 * Data shapes for the report part of an analysis, which Program serializes to JSON. A
 * ReportAnalysis holds custom reports, which list the ERP reports with their styles, the external
 * reports, and the report data definitions with their recorded changes. Each style and external
 * report carries ReportFileAsset entries for its files.
 */
#region Using Directives

using System.Collections.Generic;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Schema
{
    public class ReportAnalysis
    {
        public ReportAnalysis()
        {
            Custom = new CustomReports();
        }

        public CustomReports Custom { get; set; }
    }

    public class CustomReports
    {
        /// <summary>
        /// These lists, and the style list of Report, start empty so a probe can add to them at
        /// once. Changes, Keys and the ReportFileAssets arrays are not created by any constructor
        /// and stay null until assigned.
        /// </summary>
        public CustomReports()
        {
            Reports = new List<Report>();
            ExternalReports = new List<ExternalReport>();
            ReportDataDefs = new List<ReportDataDef>();
        }

        public List<Report> Reports { get; set; }

        public List<ExternalReport> ExternalReports { get; set; }

        public List<ReportDataDef> ReportDataDefs { get; set; }
    }

    public class Report
    {
        public Report()
        {
            ReportStyles = new List<ReportStyle>();
        }

        public string ReportID { get; set; }

        public string ReportDescription { get; set; }

        public string ReportType { get; set; }

        public bool SystemReport { get; set; }

        public List<ReportStyle> ReportStyles { get; set; }
    }

    public class ReportStyle
    {
        public string[] Companies { get; set; }

        public string PrintProgram { get; set; }

        public string ReportType { get; set; }

        public string RptDefID { get; set; }

        public bool RptDefSystemRpt { get; set; }

        public string RptDefDescription { get; set; }

        public string StyleDescription { get; set; }

        public int StyleNum { get; set; }

        public ReportFileAsset[] ReportFileAssets { get; set; }
    }

    public class ExternalReport
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public string ReportType { get; set; }

        public string ReportPath { get; set; }

        public ReportFileAsset[] ReportFileAssets { get; set; }
    }

    public class ReportDataDef
    {
        public string RptDefID { get; set; }

        public string DuplicateBaseRptDefID { get; set; }

        public string Description { get; set; }

        public List<ReportDataDefChange> Changes { get; set; }
    }

    public class ReportDataDefChange
    {
        public string TableName { get; set; }

        public ReportDataDefChangeType ChangeType { get; set; }

        public string NewValue { get; set; }

        public string OriginalValue { get; set; }

        public List<ReportDataDefChangeKey> Keys { get; set; }
    }

    public class ReportDataDefChangeKey
    {
        public string KeyName { get; set; }

        public string KeyValue { get; set; }
    }

    public enum ReportDataDefChangeType
    {
        Add,
        Delete,
        Update
    }
}
