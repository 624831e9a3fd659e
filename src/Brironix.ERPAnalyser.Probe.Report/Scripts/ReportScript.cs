/*
 * Reads report configuration from an ERP database through LINQ to SQL mappings and builds one
 * ReportData snapshot: company report settings, menu entries that start reports, report data
 * definitions, and report styles joined to their report descriptions. Duplicated data definitions
 * are followed back through their DuplicateOf chain to a base definition. Primary key field names
 * of the report definition tables are gathered into probeUtil.zKeyFieldValuesDict before any
 * comparison runs. For each style group whose definition is a user duplicate, rows of the
 * duplicate and its base are read from every definition table and passed to probeUtil in both
 * directions, and system definitions are dropped last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe.Reports;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using Brironix.ERPAnalyser.Schema;
using System.Data;
using ReportStyle = Brironix.ERPAnalyser.Probe.Reports.ReportStyle;

namespace Brironix.ERPAnalyser.Probe.Scripts
{
    /// <summary>
    /// Maps Ice.ReportStyle; the Column attributes carry no names, so each property maps to the
    /// column of the same name.
    /// </summary>
    [Table(Name="Ice.ReportStyle")]
    public class RptStyle
    {
        [Column]
        public string Company { get; set; }
        [Column]
        public string ReportID { get; set; }
        [Column]
        public int StyleNum { get; set; }
        [Column]
        public string StyleDescription { get; set; }
        [Column]
        public string RptTypeID { get; set; }
        [Column]
        public string PrintProgram { get; set; }
        [Column]
        public string RptDefID { get; set; }
        [Column]
        public string CompanyList { get; set; }
        [Column]
        public int ServerNum { get; set; }
        [Column]
        public string OutputLocation { get; set; }
        [Column]
        public Guid SysRowID { get; set; }
        [Column]
        public string SysRevID { get; set; }
        [Column]
        public string OutputEDI { get; set; }
        [Column]
        public bool SystemFlag { get; set; }
        [Column]
        public string CGCCode { get; set; } 
    }

    /// <summary>
    /// Only the ID and description are mapped, which is all the style join in Run needs.
    /// </summary>
    [Table(Name = "Ice.Report")]
    public class Report
    {
        [Column]
        public string ReportID { get; set; }
        [Column]
        public string RptDescription { get; set; }
    }

    /// <summary>
    /// A key defined on a data table; Run uses only rows flagged as primary keys.
    /// </summary>
    [Table(Name = "Ice.zKey")]
    public class zKey
    {
        [Column]
        public string DataTableID { get; set; }
        [Column]
        public bool IsPrimaryKey { get; set; }
        [Column]
        public string KeyID { get; set; }
    }

    /// <summary>
    /// One row per field in a key, matched to zKey on both KeyID and DataTableID.
    /// </summary>
    [Table(Name = "Ice.zKeyField")]
    public class zKeyField
    {
        [Column]
        public string DataTableID { get; set; }
        [Column]
        public string FieldName { get; set; }
        [Column]
        public string KeyID { get; set; }
    }

    [ProbeScript("Reports")]
    public class ReportScript : ProbeScript<ReportData>
    {
        #region Private Variables
        /// <summary>
        /// Replaced at the start of each Run and also filled by GetRptDefChanges, so that method
        /// only works during Run.
        /// </summary>
        private ReportData data;
        #endregion

        #region Run methods
        public override ReportData Run()
        {
          
            data = new ReportData();
           
            //Get the Company Report Settings
            IQueryable<SysCompany> sysCmps = Db.GetTable<SysCompany>();
            // Reads the three columns in the query, then copies them into CompanyReportSetting,
            // renaming SSRSBaseURL to SSRSURL.
            data.CompanyReportSetting = sysCmps.Select(x => new
            {
                x.Company,
                x.ReportTypePref,
                x.SSRSBaseURL
            }).Select(rec => new CompanyReportSetting { Company = rec.Company, ReportTypePref = rec.ReportTypePref, SSRSURL = rec.SSRSBaseURL }).ToList();

            //Get the Menu Link Report Info
            IQueryable<Menu> linkRpts = Db.GetTable<Menu>().Where(x => (x.OptionType == "R" || x.OptionType == "B") && x.OptionSubType == "R" && x.Arguments.Contains("-r"));
            // The filter admits only option types R and B, so R becomes "S" and every other row,
            // that is B, becomes "C".
            data.MenuLinkReport = linkRpts.Select(lnk => new MenuLinkReport() { MenuID = lnk.MenuID, MenuDesc = lnk.MenuDesc, ReportType = lnk.OptionType == "R" ? "S" : "C", Arguments = lnk.Arguments }).ToList();
            
            //Get RptDataDef
            var rptDataLst = Db.GetTable<RptDataDefInternal>().ToList();
            // Only definitions marked as duplicates get a resolved base.
            foreach (var dataDef in rptDataLst.Where(x => x.DuplicateOf != ""))
            {
                // The definition's own ID seeds the visited list, so a chain leading back to it
                // stops.
                dataDef.DuplicateOfBase = GetBaseRptDefID(dataDef.DuplicateOf,dataDef.RptDefID, rptDataLst);
            }
            // SysRevID is read from the first four bytes of the stored byte array, in the
            // machine's byte order.
            data.RptDataDef = rptDataLst.Select(def => new RptDataDef()
            {
                Company = def.Company,
                RptDefID = def.RptDefID,
                RptDescription = def.RptDescription,
                SystemRpt = def.SystemRpt,
                RptTypeID = def.RptTypeID,
                DuplicateOf = def.DuplicateOf,
                SysRevID = BitConverter.ToInt32(def.SysRevID, 0),
                CGCCode = def.CGCCode,
                DuplicateOfBase = def.DuplicateOfBase
            }).ToList();

            //Key Values to do comparision
            IQueryable<zKey> primaryKeys = Db.GetTable<zKey>().Where(z => z.IsPrimaryKey && rptTablesLst.Contains(z.DataTableID));         
            // Primary keys above are limited to tables in rptTablesLst; RptDefID fields are left
            // out, so only the other key fields are collected.
            IQueryable<zKeyField> keyFields = Db.GetTable<zKeyField>().Where(z => z.FieldName != "RptDefID");

           //Query to get all the keys
            foreach (zKey primaryKey in primaryKeys)
            {
                 // Runs as a separate query for each primary key when enumerated below.
                 var keyData = keyFields.Where(x => x.KeyID == primaryKey.KeyID && x.DataTableID == primaryKey.DataTableID);
                 if (keyData != null)
                 {
                     foreach (var value in keyData)
                     {
                         // The first field of a table creates its list, and later fields are
                         // appended in query order.
                         if (!probeUtil.zKeyFieldValuesDict.Keys.Contains(value.DataTableID))
                         {
                             probeUtil.zKeyFieldValuesDict.Add(value.DataTableID, new List<string> { value.FieldName });
                         }
                         else
                         {
                             probeUtil.zKeyFieldValuesDict[value.DataTableID].Add(value.FieldName);
                         }
                     }
                 }
            }

            //Get Report Style
            var reportStyleQuery = from rpStyle in Db.GetTable<RptStyle>()
                                   join rpt in Db.GetTable<Report>() on rpStyle.ReportID equals rpt.ReportID
                                   select new { rpStyle, rpt };
            // Being an inner join, styles whose ReportID has no Ice.Report row are left out;
            // SysRowID is stored as text.
            data.ReportStyle = reportStyleQuery.Select(s => new ReportStyle
                {
                    ReportID = s.rpStyle.ReportID,
                    RptDefID = s.rpStyle.RptDefID,
                    Company = s.rpStyle.Company,
                    StyleNum = s.rpStyle.StyleNum,
                    StyleDescription = s.rpStyle.StyleDescription,
                    RptTypeID = s.rpStyle.RptTypeID,
                    PrintProgram = s.rpStyle.PrintProgram,
                    CompanyList = s.rpStyle.CompanyList,
                    ServerNum = s.rpStyle.ServerNum,
                    OutputLocation = s.rpStyle.OutputLocation,
                    SysRowID = s.rpStyle.SysRowID.ToString(),
                    OutputEDI = s.rpStyle.OutputEDI,
                    SystemFlag = s.rpStyle.SystemFlag,
                    CGCCode = s.rpStyle.CGCCode,
                    RptDescription = s.rpt.RptDescription
                }).ToList();
         
            //Reset the RptDefDescription as long in the base report
            foreach (IGrouping<String, ReportStyle> grp in data.ReportStyle.GroupBy(x => x.RptDefID))
            {
                // Groups are keyed by RptDefID alone, so if several companies have a matching
                // non-system definition, only the first found is used.
                RptDataDef duplicateOfRpt = data.RptDataDef.FirstOrDefault(x => x.RptDefID == grp.Key && x.SystemRpt == false && x.DuplicateOfBase != "");                
                if (duplicateOfRpt != null)
                {
                    // Compared once normally and once with reverse set, and each call queries all
                    // eleven tables again.
                    GetRptDefChanges(duplicateOfRpt.RptDefID, duplicateOfRpt.DuplicateOfBase);
                    GetRptDefChanges(duplicateOfRpt.RptDefID, duplicateOfRpt.DuplicateOfBase, true);
                    foreach (var rptStyle in grp)
                    {
                        // Every style sharing this definition gets its description and flag, which
                        // is always false here because of the filter above.
                        rptStyle.RptDefDescription = duplicateOfRpt.RptDescription;
                        rptStyle.RptDefSystemRpt = duplicateOfRpt.SystemRpt;
                    }
                }
            }            
            //Remove SystemRpt as we are only interested in report styles requests on User created Report Designer Reports
            data.RptDataDef.RemoveAll(x => x.SystemRpt == true);
            // Styles of system definitions remain in ReportStyle; only RptDataDef is trimmed.
            return data;
        }

        /// <summary>
        /// Creates RptDefChange on first use, then for each definition table loads the rows of both
        /// IDs and passes them to probeUtil.GetDataDefChange with the shared data object.
        /// </summary>
        private void GetRptDefChanges(string rptDefId,string duplicateOf,bool reverse=false)
        {
            if (data.RptDefChange == null)
            {
                data.RptDefChange = new List<RptDefChange>();
            }
            foreach (string rptTable in rptTablesLst)
            {
                // The table name comes from the fixed rptTablesLst array, and both IDs go through
                // EscapeSqlLiteral first.
                string qry = string.Format("select * from Ice.{0} where RptDefID = '{1}' or RptDefID = '{2}'",
                    rptTable, EscapeSqlLiteral(rptDefId), EscapeSqlLiteral(duplicateOf));
                var dt = Utils.ExecuteSQLQueryIntoTable(Settings.Current.CurrentEnvironment.SQLDefaultConnectionString,
                        qry, -1);
                // The DataTable is named after its source table before it is passed on.
                dt.TableName = rptTable;
                probeUtil.GetDataDefChange(dt, rptDefId, duplicateOf, reverse,data);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal; null is
        /// returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Follows DuplicateOf links recursively. With A duplicating B and B duplicating C,
        /// GetBaseRptDefID("B","A") finds C not visited, calls ("C","A~B"), finds no duplicate row
        /// for C and returns "C". With A and B duplicating each other, ("B","A") sees A already
        /// visited and returns "B".
        /// </summary>
        private string GetBaseRptDefID(string rptDefId,string viewedReports, List<RptDataDefInternal> rptdataLst)
        {
            var rec = rptdataLst.FirstOrDefault(x => x.DuplicateOf != "" && x.DuplicateOf != rptDefId && x.RptDefID == rptDefId);
            if (rec != null && !viewedReports.Split(new char[]{'~'}).Contains(rec.DuplicateOf))
            {
                return GetBaseRptDefID(rec.DuplicateOf,viewedReports + "~" + rptDefId, rptdataLst);
            }
            return rptDefId;
        }
        #endregion

        /// <summary>
        /// The eleven report definition tables, used to filter zKey rows and queried under the Ice
        /// schema.
        /// </summary>
        private readonly string[] rptTablesLst = new string[] { "RptCalcField", "RptExclude", "RptLinkTable", "RptLinkField", "RptLiterals", "RptRelation", 
                                          "RptRelationField", "RptRule", "RptRuleCond", "RptTable", "RptWhereItem" };
    }
}
