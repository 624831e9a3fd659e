// Stand-in for the Crystal Reports engine (CrystalDecisions.CrystalReports.Engine), which cannot be had here.
// ReportDocument.Load reads a report kept as a small XML file:
//   <Report RecordSelectionFormula="..."><Table Name="Customer" Server=""/><Link From="A" To="B"/>
//   <Formula Name="F"/><Group Name="G"/><Parameter Name="P"/><Subreport Name="S">...same...</Subreport></Report>
// Only the members that CrystalReportAnalysis calls are here, named as the engine names them.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        public Database Database { get; private set; }
        public DataDefinition DataDefinition { get; private set; }
        public string RecordSelectionFormula { get; private set; }
        public List<ReportDocument> Subreports { get; private set; }

        public void Load(string filename)
        {
            Read(XDocument.Load(filename).Root);
        }

        public void Close()
        {
        }

        private void Read(XElement report)
        {
            RecordSelectionFormula = (string)report.Attribute("RecordSelectionFormula") ?? "";
            Database = new Database
            {
                Tables = report.Elements("Table").Select(t => new Table
                {
                    LogOnInfo = new TableLogOnInfo { ConnectionInfo = new ConnectionInfo { ServerName = (string)t.Attribute("Server") ?? "" } }
                }).ToList(),
                Links = report.Elements("Link").Select(l => (string)l.Attribute("From") + "-" + (string)l.Attribute("To")).ToList()
            };
            DataDefinition = new DataDefinition
            {
                FormulaFields = Names(report, "Formula"),
                Groups = Names(report, "Group"),
                ParameterFields = Names(report, "Parameter")
            };
            Subreports = report.Elements("Subreport").Select(s =>
            {
                var subreport = new ReportDocument();
                subreport.Read(s);
                return subreport;
            }).ToList();
        }

        private static List<string> Names(XElement report, string element)
        {
            return report.Elements(element).Select(e => (string)e.Attribute("Name")).ToList();
        }
    }

    public class Database
    {
        public List<Table> Tables { get; set; }
        public List<string> Links { get; set; }
    }

    public class Table
    {
        public TableLogOnInfo LogOnInfo { get; set; }
    }

    // formula, group and parameter definitions, each held by its name
    public class DataDefinition
    {
        public List<string> FormulaFields { get; set; }
        public List<string> Groups { get; set; }
        public List<string> ParameterFields { get; set; }
    }
}

namespace CrystalDecisions.Shared
{
    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; }
    }

    public class ConnectionInfo
    {
        public string ServerName { get; set; }
    }
}
