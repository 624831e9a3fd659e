/*
 * Compares the rows that two report definitions hold in one DataTable and records their
 * differences as RptDefChange entries in a ReportData. GetDataDefChange takes each row of one
 * definition, looks for rows of the other definition with the same key field values, and reports
 * changed columns or a missing row. GetTableColumnMapping supplies the column-name-to-position map
 * it indexes by. Key fields come from the shared static zKeyFieldValuesDict, which must be filled
 * per table name before a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Schema;
using Brironix.ERPAnalyser.Probe.Reports;
using System.Xml.Serialization;
using System.Data;

namespace Brironix.ERPAnalyser.Probe.Scripts
{
    /// <summary>
    /// Probe Utility class for comparing report definition data
    /// </summary>
    public static class probeUtil
    {

        /// <summary>
        /// Key column names per table name. A table with no entry has no key fields, so every row
        /// of the other definition counts as a match. Each listed name must be a column of the
        /// table, or the lookup throws.
        /// </summary>
        public static Dictionary<string, List<string>> zKeyFieldValuesDict = new Dictionary<string, List<string>>();
        /// <summary>
        /// Columns left out of the per-column comparison; any that the table lacks are skipped.
        /// </summary>
        static readonly string[] ignoredColumnList = new string[] { "SysRowID", "SysRevID", "BitFlag", "RptDefID" };
        /// <summary>
        /// 
        /// Compares the rows of a report definition table with those of the definition it duplicates, to sort out what was changed or added
        /// 
        /// </summary>
        /// <param name="tbl">table of values</param>
        /// <param name="data">data to aggregate results</param>
        public static void GetDataDefChange(DataTable tbl, string rptDefId, string duplicateOf, bool reverse, ReportData data)
        {
            // With reverse false, rows of rptDefId are matched against duplicateOf and yield a "C"
            // entry per differing column, or "A" when there is no match. With reverse true the
            // roles swap and only "D" is recorded. The table must have a RptDefID column.
            var rows = tbl.Rows.Cast<DataRow>().ToList();

            // lookup the keys from the dict for the tables.
            var keyFields = zKeyFieldValuesDict.ContainsKey(tbl.TableName) ? zKeyFieldValuesDict[tbl.TableName] : new List<string>();


            Dictionary<string, int> colDict = GetTableColumnMapping(tbl);


            foreach (var originalRec in rows.Where(x => x.ItemArray[colDict["RptDefID"]].ToString() == (reverse ? duplicateOf : rptDefId)))
            {
                var keyNames = "";
                var keyValues = "";

                var conditions = new List<Predicate<DataRow>>();

                conditions.Add(x => (x.ItemArray[colDict["RptDefID"]].ToString() == (reverse ? rptDefId : duplicateOf)));





                foreach (var zfld in keyFields)
                {

                    keyNames += keyNames != "" ? "~" + zfld : zfld;
                    // For key fields Seq and Name with values 3 and Foo, keyNames ends as
                    // "Seq~Name" and keyValues as "3~Foo".
                    keyValues += keyValues != "" ? "~" + originalRec.ItemArray[colDict[zfld]] : originalRec.ItemArray[colDict[zfld]];
                    // Key values are compared as strings, so matching does not depend on the boxed
                    // types.
                    conditions.Add(x => x.ItemArray[colDict[zfld]].ToString() == originalRec.ItemArray[colDict[zfld]].ToString());

                }

                // Lazy query, run again by each Any and foreach below.
                var matchingRecs = rows.Where(x => conditions.All(condition => condition(x))); // use the list of conditions here.

                var ignoreColumnPosns = new List<int>();

                foreach (var o in ignoredColumnList)
                {
                    if (colDict.Keys.Contains(o))
                    {
                        ignoreColumnPosns.Add(colDict[o]);
                    }
                }

                
                if (matchingRecs != null && matchingRecs.Any() && !reverse)
                {

                    foreach (var duplicateRec in matchingRecs)
                    {
                        for (int i = 0; i < originalRec.ItemArray.Length; i++)
                        {
                            if (!ignoreColumnPosns.Contains(i))
                            {
                                // Object Equals compares the boxed values, so two DBNull cells
                                // count as equal.
                                if (!originalRec.ItemArray[i].Equals(duplicateRec.ItemArray[i]))
                                {
                                    var change = new RptDefChange
                                     {
                                         LeftRptDefID = rptDefId,
                                         RightRptDefID = duplicateOf,
                                         TableName = tbl.TableName,
                                         FieldName = colDict.FirstOrDefault(x => (x.Value == i)).Key,
                                         ChangeType = "C",
                                         LeftValue = originalRec.ItemArray[i].ToString(),
                                         RightValue = duplicateRec.ItemArray[i].ToString(),
                                         KeyNames = keyNames,
                                         KeyValues = keyValues
                                     };

                                    data.RptDefChange.Add(change);
                                }
                            }
                        }
                    }


                }
                else if (!matchingRecs.Any()) // No matching key found, in the other definition.
                {
                    // Reached only when nothing matches; with reverse true and a match present,
                    // nothing is recorded.
                    var change = new RptDefChange
                                        {
                                            LeftRptDefID = rptDefId,
                                            RightRptDefID = duplicateOf,
                                            TableName = tbl.TableName,
                                            FieldName = "",
                                            ChangeType = reverse ? "D" : "A",
                                            LeftValue = "",
                                            RightValue = "",
                                            KeyNames = keyNames,
                                            KeyValues = keyValues
                                        };
                    data.RptDefChange.Add(change);
                }
            }
        }
        /// <summary>
        /// Maps each column name to its ordinal, which is the ItemArray index used above.
        /// </summary>
        private static Dictionary<string, int> GetTableColumnMapping(DataTable table)
        {
            var dict = new Dictionary<string, int>();
            int i = 0;
            foreach (DataColumn c in table.Columns)
            {
                dict.Add(c.ColumnName, i);
                i++;
            }

            return dict;
        }

    }
}
