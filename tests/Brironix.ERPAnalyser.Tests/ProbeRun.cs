/*
 * Sets up one isolated run of the analyser for a test: a temporary root holding server and backup
 * folders, a settings JSON written from the public fields, and the report tables of the shared
 * test database emptied in the constructor. Run writes the settings, calls Program.Main with the
 * settings and output paths, keeps what Main writes to standard error as Warnings, and reads the
 * analysis JSON back. Dispose removes the root. The database, Console.Error and probeUtil's static
 * dictionary are shared, so test parallelization is disabled for the assembly.
 */
using System;
using System.IO;
using System.Data.Linq;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe.Scripts;
using Brironix.ERPAnalyser.Schema;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brironix.ERPAnalyser.Tests
{
    /// <summary>
    /// One run of the program on an ERP made for a test: the database stand-in's tables emptied,
    /// a server folder, a settings file; Run starts Program as a user does and reads the analysis back.
    /// </summary>
    public sealed class ProbeRun : IDisposable
    {
        public const string ConnectionString = "Server=localhost;Port=3306;Database=Ice;User ID=erp;Password=erp";

        /// <summary>
        /// Report XML in the form the engine stub reads. The analysis counts 3 tables (two here and
        /// InvcDtl in the subreport), 1 link, 2 formulas (Total and Line), 1 group, 1 parameter and
        /// 1 non-standard connection, since Customer is the only table with a server name.
        /// </summary>
        public const string CrystalReport = "<Report RecordSelectionFormula=\"{InvcHead.Posted} = true\"><Table Name=\"InvcHead\" Server=\"\"/>"
            + "<Table Name=\"Customer\" Server=\"sql01\"/><Link From=\"InvcHead\" To=\"Customer\"/><Formula Name=\"Total\"/><Group Name=\"Cust\"/>"
            + "<Parameter Name=\"Company\"/><Subreport Name=\"Lines\"><Table Name=\"InvcDtl\" Server=\"\"/><Formula Name=\"Line\"/></Subreport></Report>";

        public readonly string Root = Directory.CreateTempSubdirectory("erp-analyser").FullName;
        /// <summary>
        /// DBLevel, PatchLevel and ReportServerUrl are read only when LoadSettings writes the
        /// settings, so set them before calling Run.
        /// </summary>
        public decimal DBLevel = 10.2m;
        public string PatchLevel = "";
        public string ReportServerUrl = "";
        public string Warnings;

        public ProbeRun()
        {
            Directory.CreateDirectory(Path.Combine(Server, "Reports"));
            // Rows are deleted rather than the database recreated, so every table any test inserts
            // into must be listed here, or rows from earlier tests leak in.
            foreach (string table in new[] { "SysCompany", "Menu", "RptDataDef", "Report", "ReportStyle", "RptCalcField", "RptExclude", "RptLinkTable",
                "RptLinkField", "RptLiterals", "RptRelation", "RptRelationField", "RptRule", "RptRuleCond", "RptTable", "RptWhereItem" })
            {
                Sql("DELETE FROM " + table);
            }
        }

        public string Server
        {
            get { return Path.Combine(Root, "server"); }
        }

        public string Backup
        {
            get { return Path.Combine(Root, "backup"); }
        }

        public static void Sql(string sql)
        {
            using (var db = new DataContext(ConnectionString))
            {
                db.Connection.Open();
                using (var command = db.Connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        public void ServerFile(string relativePath, string content)
        {
            string path = Path.Combine(Server, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// Also loads the settings into this process, which tests that call Utils.RunProbeScript
        /// directly need, because no Program.Main runs there.
        /// </summary>
        public string LoadSettings()
        {
            string settings = Path.Combine(Root, "settings.json");
            File.WriteAllText(settings, JsonConvert.SerializeObject(new
            {
                BackupDataDirectory = Backup,
                CurrentEnvironment = new
                {
                    DBLevel, DBPatchLevel = PatchLevel, ProgRootDir = Server, ServerDirectory = Server,
                    SSRLBaseUrl = ReportServerUrl, SQLDefaultConnectionString = ConnectionString
                }
            }));
            Settings.Load(settings);
            return settings;
        }

        public ReportAnalysis Run()
        {
            string settings = LoadSettings(), output = Path.Combine(Root, "analysis.json");
            probeUtil.zKeyFieldValuesDict.Clear(); // the script adds to it on each run; the program runs it once
            var error = new StringWriter();
            TextWriter standardError = Console.Error;
            // Standard error is captured to read the warnings, and it is put back in the finally
            // even when Main throws or returns non-zero.
            Console.SetError(error);
            try
            {
                Assert.Equal(0, Program.Main(new[] { settings, output }));
            }
            finally
            {
                Console.SetError(standardError);
            }
            Warnings = error.ToString();
            return JsonConvert.DeserializeObject<ReportAnalysis>(File.ReadAllText(output));
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
