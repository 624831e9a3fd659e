/*
 * Checks probeUtil.GetDataDefChange on one table that holds the rows of a copied definition
 * ("Copy") and of its base ("Base"), matched on the key fields registered for the table. The
 * forward call should add a changed field (C) and a row only the copy has (A), and the reverse
 * call a row only the base has (D).
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brironix.ERPAnalyser.Probe.Reports;
using Brironix.ERPAnalyser.Probe.Scripts;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    public class DataDefChangeTests
    {
        [Fact]
        public void ForwardPassFindsChangedAndAddedRowsAndTheReversePassOnlyRowsTheCopyLacks()
        {
            var table = new DataTable("RptWhereItem");
            foreach (string column in new[] { "RptDefID", "DataTableID", "Seq", "CompareValue", "SysRowID" })
            {
                table.Columns.Add(column, column == "Seq" ? typeof(int) : typeof(string));
            }
            table.Rows.Add("Base", "Customer", 1, "A", "b1");
            table.Rows.Add("Base", "Customer", 2, "B", "b2");
            table.Rows.Add("Base", "Part", 1, "C", "b3");
            table.Rows.Add("Copy", "Customer", 1, "A", "c1");
            table.Rows.Add("Copy", "Customer", 2, "Changed", "c2");
            table.Rows.Add("Copy", "Order", 1, "D", "c3");
            // The key-field dictionary is static and shared, so it is cleared and given only
            // DataTableID and Seq. Customer~1 then pairs b1 with c1 and gives no entry, although
            // SysRowID and RptDefID differ.
            probeUtil.zKeyFieldValuesDict.Clear();
            probeUtil.zKeyFieldValuesDict.Add("RptWhereItem", new List<string> { "DataTableID", "Seq" });
            var data = new ReportData { RptDefChange = new List<RptDefChange>() };

            probeUtil.GetDataDefChange(table, "Copy", "Base", false, data);
            probeUtil.GetDataDefChange(table, "Copy", "Base", true, data);

            // Key names and values are joined with ~ in key order, and added or deleted rows carry
            // no field name or values.
            Assert.Equal(new[] { "C Copy/Base CompareValue Changed/B DataTableID~Seq=Customer~2", "A Copy/Base  / DataTableID~Seq=Order~1",
                "D Copy/Base  / DataTableID~Seq=Part~1" }, data.RptDefChange.Select(c => string.Format("{0} {1}/{2} {3} {4}/{5} {6}={7}",
                c.ChangeType, c.LeftRptDefID, c.RightRptDefID, c.FieldName, c.LeftValue, c.RightValue, c.KeyNames, c.KeyValues)));
        }
    }
}
