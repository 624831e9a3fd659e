/*
 * End-to-end tests of the report probe. Each test builds a ProbeRun, inserts report, style, menu
 * and definition rows, and places report files in the server folder or on an HTTP report server.
 * It then runs the program and checks the resulting ReportAnalysis and the backup folder.
 * ARFormReport and ARFormAsset set up and read back the one custom report that several tests
 * share, while the first test runs only the Reports script and checks the raw ReportData.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe.Reports;
using Brironix.ERPAnalyser.Schema;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    public class ReportProbeTests
    {
        /// <summary>
        /// The path is relative to the server folder and serves both to place the file and as the
        /// style's PrintProgram, so the style points at this file.
        /// </summary>
        private const string ARFormPath = "Reports/CustomReports/ARForm/ARForm.rpt";

        /// <summary>
        /// Writes the sample Crystal report, one Report row and one ReportStyle row numbered 1001.
        /// The caller picks the style's type and print program: a .rpt path for Crystal, or a
        /// server path without extension for SSRS.
        /// </summary>
        private static void ARFormReport(ProbeRun run, string type, string printProgram)
        {
            run.ServerFile(ARFormPath, ProbeRun.CrystalReport);
            ProbeRun.Sql("INSERT INTO Report VALUES ('ARForm', 'AR Invoice Form');"
                + " INSERT INTO ReportStyle (Company, ReportID, StyleNum, StyleDescription, RptTypeID, PrintProgram, CompanyList) VALUES"
                + string.Format(" ('EPIC01', 'ARForm', 1001, 'Custom AR', '{0}', '{1}', 'EPIC02~EPIC01');", type, printProgram));
        }

        /// <summary>
        /// Asserts exactly one custom report with the ARForm description, one style and one file
        /// asset, failing the test otherwise, and returns that asset.
        /// </summary>
        private static ReportFileAsset ARFormAsset(ReportAnalysis analysis)
        {
            Schema.Report report = Assert.Single(analysis.Custom.Reports);
            Assert.Equal("AR Invoice Form", report.ReportDescription);
            return Assert.Single(Assert.Single(report.ReportStyles).ReportFileAssets);
        }

        [Fact]
        public void ScriptCollectsCompanySettingsMenuReportsDefinitionsAndStyles()
        {
            using (var run = new ProbeRun())
            {
                ProbeRun.Sql("INSERT INTO SysCompany VALUES ('EPIC01', 'SSRS', 'http://localhost/ReportServer');"
                    + " INSERT INTO Menu (Company, MenuID, MenuDesc, Arguments, OptionType, OptionSubType) VALUES"
                    + " ('EPIC01', 'UD01', 'AR custom', '-r Reports/AR.rpt', 'B', 'R'), ('EPIC01', 'UD02', 'A form', '-r Reports/AR.rpt', 'B', 'F'),"
                    + " ('EPIC01', 'UD03', 'No report', '-c 1', 'R', 'R');"
                    + " INSERT INTO RptDataDef (Company, RptDefID, RptDescription, SystemRpt, DuplicateOf) VALUES ('', 'ARForm', 'System AR', 1, ''),"
                    + " ('EPIC01', 'ARCopy', 'AR copy', 0, 'ARForm'), ('EPIC01', 'ARCopy2', 'AR copy of copy', 0, 'ARCopy');"
                    + " INSERT INTO Report VALUES ('ARForm', 'AR Invoice Form');"
                    + " INSERT INTO ReportStyle (Company, ReportID, StyleNum, RptTypeID, PrintProgram, RptDefID, CompanyList) VALUES"
                    + " ('EPIC01', 'ARForm', 1001, 'SSRS', 'reports/ARForm', 'ARCopy2', 'EPIC01');");
                // The settings must be loaded here because this test runs the script directly, not
                // through Program.Main.
                run.LoadSettings();

                ReportData data = Utils.RunProbeScript<ReportData>("Reports");

                CompanyReportSetting company = Assert.Single(data.CompanyReportSetting);
                Assert.Equal(new[] { "EPIC01", "SSRS", "http://localhost/ReportServer" }, new[] { company.Company, company.ReportTypePref, company.SSRSURL });
                // Only UD01 comes through: UD02 differs in OptionSubType ('F'), and UD03 has no -r
                // argument.
                MenuLinkReport menu = Assert.Single(data.MenuLinkReport);
                Assert.Equal(new[] { "UD01", "C", "-r Reports/AR.rpt" }, new[] { menu.MenuID, menu.ReportType, menu.Arguments });
                // DuplicateOf is followed down the chain: ARCopy2 copies ARCopy, which copies
                // ARForm, so both name ARForm. The system definition itself (SystemRpt 1) is not
                // listed.
                Assert.Equal(new[] { "ARCopy:ARForm", "ARCopy2:ARForm" }, data.RptDataDef.Select(d => d.RptDefID + ":" + d.DuplicateOfBase).OrderBy(d => d));
                Probe.Reports.ReportStyle style = Assert.Single(data.ReportStyle);
                // RptDescription comes from the Report row, and RptDefDescription from the style's
                // RptDefID, ARCopy2.
                Assert.Equal(new[] { "AR Invoice Form", "AR copy of copy", "reports/ARForm" }, new[] { style.RptDescription, style.RptDefDescription, style.PrintProgram });
            }
        }

        [Fact]
        public void CustomCrystalReportsInSubfoldersAreBackedUpAndAnalysed()
        {
            using (var run = new ProbeRun())
            {
                ARFormReport(run, "Crystal", ARFormPath);
                // This custom report file is referred to by no style, and the single report
                // asserted below shows it is not picked up.
                run.ServerFile("Reports/CustomReports/Unused/Unused.rpt", ProbeRun.CrystalReport);

                ReportFileAsset asset = ARFormAsset(run.Run());

                Assert.True(asset.AnalysisPerformed);
                // These counts trace from ProbeRun.CrystalReport, as laid out there.
                Assert.Equal(new[] { 3, 1, 2, 1, 1, 1 }, new[] { asset.NumTables, asset.NumDatabaseLinks, asset.NumFormula, asset.NumGroups,
                    asset.NumParameterFields, asset.NumNonStandardConnections });
                Assert.Equal("{InvcHead.Posted} = true", asset.RecordSelectionFormula);
                Assert.StartsWith(Path.Combine(run.Backup, "Crystal"), asset.FilePath);
                // The backup copy under backup/Crystal keeps the file's content unchanged.
                Assert.Equal(ProbeRun.CrystalReport, File.ReadAllText(asset.FilePath));
            }
        }

        [Fact]
        public void StandardReportsChangedInPlaceAreFoundWithTheStandardCache()
        {
            using (var run = new ProbeRun())
            {
                // DBLevel 9.04 selects the cache file 9.04.txt below, and 702A is the patch level
                // its lines are matched against.
                run.DBLevel = 9.04m;
                run.PatchLevel = "702A";
                foreach (string name in new[] { "Modified", "Older", "Current", "Own" })
                {
                    run.ServerFile(string.Format("Reports/{0}.rpt", name), string.Format("<Report RecordSelectionFormula=\"{0}\"/>", name));
                    ProbeRun.Sql(string.Format("INSERT INTO Report VALUES ('{0}', '');"
                        + " INSERT INTO ReportStyle (ReportID, RptTypeID, PrintProgram) VALUES ('{0}', 'Crystal', 'Reports/{0}.rpt');", name));
                }
                string cache = Path.Combine(AppContext.BaseDirectory, "ReportCache", "9.04.txt");
                // Each line is patch|md5|file. Modified's hash differs from its content, so it is
                // custom. Older matches only its 701B line while the 702A line differs, so it is
                // custom too. Current matches at 702A and is standard. Own has no line and, as the
                // assertion shows, is not reported.
                File.WriteAllLines(cache, new[] { "# <patch level>|<md5>|<file name>", "702A|" + Md5("standard") + "|Modified.rpt",
                    "701B|" + Md5("<Report RecordSelectionFormula=\"Older\"/>") + "|Older.rpt", "702A|" + Md5("newer") + "|Older.rpt",
                    "702A|" + Md5("<Report RecordSelectionFormula=\"Current\"/>") + "|Current.rpt" });
                ReportAnalysis analysis;
                try
                {
                    analysis = run.Run();
                }
                finally
                {
                    // The cache sits beside the test binaries, so it is removed even on failure to
                    // keep it away from other tests.
                    File.Delete(cache);
                }

                Assert.Equal(new[] { "Modified", "Older" }, analysis.Custom.Reports.Select(r => r.ReportID).OrderBy(r => r));
            }
        }

        [Fact]
        public void SSRSReportsAreDownloadedAndAMissingOneIsAWarning()
        {
            using (var run = new ProbeRun())
            {
                string folder = Path.Combine(run.Root, "ReportServer");
                Directory.CreateDirectory(Path.Combine(folder, "reports/SSRS"));
                File.WriteAllText(Path.Combine(folder, "reports/SSRS/ARForm.rdl"), "<Report>AR</Report>");
                File.WriteAllText(Path.Combine(folder, "reports/SSRS/Packing.rdl"), "<Report>Packing</Report>");
                // Binding to port 0 makes the OS pick a free port, and stopping frees it for the
                // HTTP listener started right after.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                run.ReportServerUrl = string.Format("http://localhost:{0}/ReportServer", ((IPEndPoint)port.LocalEndpoint).Port);
                port.Stop();
                // Serves the two .rdl files, while the Missing report of the UD02 menu has no file
                // and gets 404.
                HttpListener server = ReportServer.Program.Start(new Uri(run.ReportServerUrl).Port, folder);
                ARFormReport(run, "SSRS", "reports/SSRS/ARForm");
                // An empty .rpt on the server; the asserts below show that the style's asset is
                // still the downloaded .rdl.
                run.ServerFile("Reports/SSRS/ARForm.rpt", "");
                ProbeRun.Sql("INSERT INTO Menu (MenuID, MenuDesc, Arguments, OptionType, OptionSubType) VALUES"
                    + " ('UD01', 'Packing', '-r reports/SSRS/Packing', 'R', 'R'), ('UD02', 'Missing', '-r reports/SSRS/Missing', 'R', 'R');");
                ReportAnalysis analysis;
                try
                {
                    analysis = run.Run();
                }
                finally
                {
                    // Stopped in the finally so the listener's port is released even when the run
                    // fails.
                    server.Stop();
                }

                ReportFileAsset asset = ARFormAsset(analysis);
                // The download lands under backup/SSRS at the print program path plus .rdl.
                Assert.Equal("<Report>AR</Report>", File.ReadAllText(Path.Combine(run.Backup, "SSRS/reports/SSRS/ARForm.rdl")));
                Assert.Equal(Path.Combine(run.Backup, "SSRS/reports/SSRS/ARForm.rdl"), asset.FilePath);
                ExternalReport packing = analysis.Custom.ExternalReports.Single(e => e.Id == "UD01");
                Assert.Equal("SSRS", packing.ReportType);
                Assert.Equal("<Report>Packing</Report>", File.ReadAllText(Assert.Single(packing.ReportFileAssets).FilePath));
                // The 404 leaves the menu's external report in place, with no file asset and only
                // a warning.
                Assert.Empty(analysis.Custom.ExternalReports.Single(e => e.Id == "UD02").ReportFileAssets);
                Assert.Contains("Unable to download SSRS Report reports/SSRS/Missing", run.Warnings);
            }
        }

        [Fact]
        public void MenuLinkedReportsAreExternalReportsOncePerPath()
        {
            using (var run = new ProbeRun())
            {
                run.ServerFile("Reports/CustomReports/Menu/Menu.rpt", ProbeRun.CrystalReport);
                // Both menus point at the same file, with -r in different positions among the
                // arguments.
                ProbeRun.Sql("INSERT INTO Menu (MenuID, MenuDesc, Arguments, OptionType, OptionSubType) VALUES"
                    + " ('UD01', 'Menu report', '-r Reports/CustomReports/Menu/Menu.rpt -c 1', 'B', 'R'),"
                    + " ('UD02', 'Same report', '-c 2 -r Reports/CustomReports/Menu/Menu.rpt', 'B', 'R');");

                // One external report results, and it takes the first menu's ID and description.
                ExternalReport external = Assert.Single(run.Run().Custom.ExternalReports);

                Assert.Equal(new[] { "UD01", "Menu report", "Crystal", "Reports/CustomReports/Menu/Menu.rpt" },
                    new[] { external.Id, external.Description, external.ReportType, external.ReportPath });
                ReportFileAsset asset = Assert.Single(external.ReportFileAssets);
                Assert.True(asset.AnalysisPerformed);
                Assert.Equal(3, asset.NumTables);
            }
        }

        [Fact]
        public void WithoutTheCrystalEngineReportsAreBackedUpButNotAnalysed()
        {
            using (var run = new ProbeRun())
            {
                ARFormReport(run, "Crystal", ARFormPath);
                string engine = Path.Combine(AppContext.BaseDirectory, "CrystalDecisions.CrystalReports.Engine.dll");
                // Moving the engine assembly aside makes loading it fail. It is moved back in the
                // finally, and tests run one at a time, so no other test sees it missing.
                File.Move(engine, engine + ".away");
                ReportAnalysis analysis;
                try
                {
                    analysis = run.Run();
                }
                finally
                {
                    File.Move(engine + ".away", engine);
                }

                ReportFileAsset asset = ARFormAsset(analysis);
                // Without the engine the asset is still backed up but gets no counts.
                Assert.False(asset.AnalysisPerformed);
                Assert.Equal(0, asset.NumTables);
                Assert.True(File.Exists(asset.FilePath));
                Assert.Contains("Crystal Reports RunTime is not installed", run.Warnings);
            }
        }

        [Fact]
        public void AReportTheEngineCannotReadIsAWarningAndTheRunGoesOn()
        {
            using (var run = new ProbeRun())
            {
                // This content is not XML, so loading it fails, and the run should warn and go on.
                run.ServerFile("Reports/CustomReports/Broken/Broken.rpt", "not a report");
                ProbeRun.Sql("INSERT INTO Report VALUES ('Broken', '');"
                    + " INSERT INTO ReportStyle (ReportID, RptTypeID, PrintProgram) VALUES ('Broken', 'Crystal', 'Reports/CustomReports/Broken/Broken.rpt');");
                ARFormReport(run, "Crystal", ARFormPath);

                ReportAnalysis analysis = run.Run();

                Assert.Contains("Could not Analyse Crystal Report", run.Warnings);
                ReportFileAsset broken = Assert.Single(Assert.Single(analysis.Custom.Reports.Single(r => r.ReportID == "Broken").ReportStyles).ReportFileAssets);
                Assert.False(broken.AnalysisPerformed);
                Assert.True(File.Exists(broken.FilePath));
                // ARForm is still analysed, so the failure stays confined to Broken.
                Assert.True(analysis.Custom.Reports.Single(r => r.ReportID == "ARForm").ReportStyles[0].ReportFileAssets[0].AnalysisPerformed);
            }
        }

        [Fact]
        public void ReportDataDefinitionChangesAgainstTheirBaseReachTheAnalysis()
        {
            using (var run = new ProbeRun())
            {
                // Template for the rows, with {0} as the RptDefID, which gives ARForm and ARCopy
                // the same three RptTable rows. ARCopy2 changes InvcHead's description, drops
                // InvcDtl and adds Part.
                string rows = "('{0}', 'InvcHead', 'Invoice header'), ('{0}', 'Customer', 'Customer'), ('{0}', 'InvcDtl', 'Invoice lines'), ";
                ProbeRun.Sql("INSERT INTO RptDataDef (RptDefID, RptDescription, SystemRpt, DuplicateOf) VALUES ('ARForm', 'System AR', 1, ''),"
                    + " ('ARCopy', 'AR copy', 0, 'ARForm'), ('ARCopy2', 'AR copy of copy', 0, 'ARCopy');"
                    + " INSERT INTO RptTable (RptDefID, DataTableID, Description) VALUES " + string.Format(rows, "ARForm") + string.Format(rows, "ARCopy")
                    + " ('ARCopy2', 'InvcHead', 'Changed header'), ('ARCopy2', 'Customer', 'Customer'), ('ARCopy2', 'Part', 'Part');"
                    + " INSERT INTO Report VALUES ('ARForm', 'AR Invoice Form');"
                    + " INSERT INTO ReportStyle (ReportID, StyleNum, RptTypeID, PrintProgram, RptDefID) VALUES"
                    + " ('ARForm', 1, 'SSRS', 'reports/ARForm', 'ARCopy'), ('ARForm', 2, 'SSRS', 'reports/ARForm', 'ARCopy2');");

                var definitions = run.Run().Custom.ReportDataDefs.ToDictionary(d => d.RptDefID);

                Assert.Equal(new[] { "ARCopy", "ARCopy2" }, definitions.Keys.OrderBy(k => k));
                // Both copies are compared with the system definition at the end of the
                // DuplicateOf chain, not with ARCopy.
                Assert.Equal(new[] { "ARForm", "ARForm" }, new[] { definitions["ARCopy"].DuplicateBaseRptDefID, definitions["ARCopy2"].DuplicateBaseRptDefID });
                Assert.Equal("AR copy of copy", definitions["ARCopy2"].Description);
                // ARCopy has exactly ARForm's rows, so it has no changes. ARCopy2 gives one each
                // of Update, Add and Delete, with the copy's value as NewValue and the base's as
                // OriginalValue.
                Assert.Empty(definitions["ARCopy"].Changes);
                Assert.Equal(new[] { "Update RptTable DataTableID=InvcHead Changed header/Invoice header", "Add RptTable DataTableID=Part /",
                    "Delete RptTable DataTableID=InvcDtl /" }, definitions["ARCopy2"].Changes.Select(c => string.Format("{0} {1} {2} {3}/{4}",
                    c.ChangeType, c.TableName, string.Join(",", c.Keys.Select(k => k.KeyName + "=" + k.KeyValue)), c.NewValue, c.OriginalValue)));
            }
        }

        private static string Md5(string content)
        {
            // Uppercase hex MD5 of the UTF-8 bytes. These match what File.WriteAllText wrote to
            // the report files, since it writes UTF-8 without a byte order mark.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(content)));
        }
    }
}
