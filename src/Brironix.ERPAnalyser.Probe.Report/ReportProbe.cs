#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe.Reports;
using Brironix.ERPAnalyser.Report;
using Brironix.ERPAnalyser.Schema;

using Newtonsoft.Json;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Probe
{
    /// <summary>
    /// Collects report styles, externally linked menu reports and report data definition changes
    /// into the analysis, copying Crystal files and downloading SSRS reports into the backup
    /// directory as it goes.
    /// </summary>
    public class ReportProbe : ProbeBase
    {
        #region Private Fields

        private string _SSRSBackupDirectory;
        private string _CrystalBackupDirectory;
        private string _clientServerPath;
        private bool _CrystalReportInstalled;

        #endregion Private Fields

        #region Public Properties

        public override string ProbeName
        {
            get { return "Reports"; }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override void RunInternal(ReportAnalysis reportAnalysis)
        {
            ReportData reportData = Utils.RunProbeScript<ReportData>("Reports");
            this.Logger.DebugLogInformation(string.Format("RunInternal.obj : {0}", JsonConvert.SerializeObject(reportData, Formatting.Indented)));
            // Read once per run; GenerateFileAssets only analyses Crystal files when this is true,
            // but the files are still copied.
            _CrystalReportInstalled = CrystalReportChecker.IsInstalled;
            if (!_CrystalReportInstalled)
            {                
                LogWarning("Crystal Reports RunTime is not installed, no Crystal Reports Analysis will be performed.");
            }
            this.Logger.DebugLogInformation(string.Format("_CrystalReportInstalled : {0}", _CrystalReportInstalled));

            // Both backup folders are created up front because GenerateFileAssets copies and
            // downloads into them without creating the roots.
            _SSRSBackupDirectory = Path.Combine(Settings.Current.BackupDataDirectory, "SSRS");
            _CrystalBackupDirectory = Path.Combine(Settings.Current.BackupDataDirectory, "Crystal");

            if (!Directory.Exists(_SSRSBackupDirectory))
                Directory.CreateDirectory(_SSRSBackupDirectory);

            if (!Directory.Exists(_CrystalBackupDirectory))
                Directory.CreateDirectory(_CrystalBackupDirectory);

            // Pre-E10 environments resolve relative report paths against ProgRootDir, later ones
            // against ServerDirectory.
            _clientServerPath = Settings.Current.CurrentEnvironment.IsPreE10 ? Settings.Current.CurrentEnvironment.ProgRootDir : Settings.Current.CurrentEnvironment.ServerDirectory;

            string reportServerURL = string.Empty;
            // Only E10 supplies a report server URL; otherwise it stays empty and
            // GenerateFileAssets returns null for every SSRS style.
            if (Settings.Current.CurrentEnvironment.IsE10)
            {
                reportServerURL = Settings.Current.CurrentEnvironment.SSRLBaseUrl;
            }
            // DoReportAnalysis must run first: it rewrites _clientServerPath, which
            // ProcessExternalReports then uses through GenerateFileAssets.
            DoReportAnalysis(reportAnalysis, reportData, reportServerURL);
            ProcessExternalReports(reportAnalysis, reportData, reportServerURL);
            AddReportDataDefChanges(reportAnalysis, reportData);
        }

        #endregion Protected Methods

        #region Private Methods

        private void AddReportDataDefChanges(ReportAnalysis reportAnalysis, ReportData reportData)
        {
            // Changes are attached by LeftRptDefID, the duplicate definition; LeftValue becomes
            // NewValue and RightValue, from the base, becomes OriginalValue. "A" maps to Add, "D"
            // to Delete and every other code, including "C", to Update.
            reportAnalysis.Custom.ReportDataDefs.AddRange(reportData.RptDataDef.Select(rd => new ReportDataDef()
            {
                RptDefID = rd.RptDefID,
                DuplicateBaseRptDefID = rd.DuplicateOfBase,                
                Description = rd.RptDescription,
                Changes = reportData.RptDefChange.Where(c => c.LeftRptDefID.Equals(rd.RptDefID)).Select(c => new ReportDataDefChange()
                {
                    TableName = c.TableName,
                    ChangeType = c.ChangeType.Equals("A") ? ReportDataDefChangeType.Add : (c.ChangeType.Equals("D") ? ReportDataDefChangeType.Delete : ReportDataDefChangeType.Update),
                    NewValue = c.LeftValue,
                    OriginalValue = c.RightValue,
                    Keys = ConvertKeysFromString(c.KeyNames, c.KeyValues)
                }).ToList()
            }));
        }

        /// <summary>
        /// Names and values are '~'-separated and paired by position, so keyValues needs at least
        /// as many parts as keyNames. "Company~Seq" with "X1~3" gives two keys.
        /// </summary>
        private List<ReportDataDefChangeKey> ConvertKeysFromString(string keyNames, string keyValues)
        {
            List<ReportDataDefChangeKey> keys = keyNames.Split('~').Select(n => new ReportDataDefChangeKey() { KeyName = n }).ToList();
            var values = keyValues.Split('~');
            for (int i = 0; i < keys.Count; i++)
                keys[i].KeyValue = values[i];

            return keys;
        }

        private void ProcessExternalReports(ReportAnalysis reportAnalysis, ReportData reportData, string reportServerURL)
        {
            // One entry per distinct "r" argument value; the first menu for that path supplies Id
            // and Description. The type code "S" means SSRS, anything else Crystal.
            var reports = reportData.MenuLinkReport.Where(m => m.Arguments.Length > 0)
                .Select(m => new { MenuDesc = m.MenuDesc, ReportPath = Utils.GetMenuArgumentValue(m.Arguments, "r"), MenuID = m.MenuID, ReportType = m.ReportType }).GroupBy(g => g.ReportPath).Select(g => g.FirstOrDefault()).Select(m => new ExternalReport()
                {
                    Id = m.MenuID,
                    Description = m.MenuDesc,
                    ReportType = m.ReportType.Equals("S") ? "SSRS" : "Crystal",
                    ReportPath = m.ReportPath,
                    ReportFileAssets = GenerateFileAssets(m.ReportType.Equals("S") ? ReportStyleType.SSRS : ReportStyleType.Crystal, m.ReportPath, reportServerURL, true)
                    
                });
            // The query is lazy, so the downloads and file copies in GenerateFileAssets happen
            // here, during AddRange.
            reportAnalysis.Custom.ExternalReports.AddRange(reports);           
        }

        /// <summary>
        /// reportPath may hold several comma-separated paths, each handled in turn. Returns null,
        /// not an empty array, when an SSRS path has no server URL or a Crystal source file is
        /// missing, and that return drops assets already gathered for earlier paths.
        /// </summary>
        private ReportFileAsset[] GenerateFileAssets(ReportStyleType type, string reportPath, string reportServerURL, bool doAnalysis = false)
        {
            this.Logger.DebugLogInformation(string.Format("type :{0}", type));
            this.Logger.DebugLogInformation(string.Format("reportPath :{0}", reportPath));
            this.Logger.DebugLogInformation(string.Format("reportServerURL :{0}", reportServerURL));
            this.Logger.DebugLogInformation(string.Format("doAnalysis :{0}", doAnalysis));

            var fileAssets = new List<ReportFileAsset>();
            // if we are asking for the file asset, add the .rpt file to the list, and report the SSRS report

            string[] reportPaths = reportPath.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in reportPaths)
            {
                string reportFileName = item;
                try
                {

                    if (type == ReportStyleType.SSRS)
                    {
                        if (string.IsNullOrEmpty(reportServerURL))
                        {
                            return null;
                        }
                        else
                        {
                            try
                            {
                                fileAssets.AddRange(SSRSReportDownloader.DownloadReport(reportServerURL, reportFileName, _SSRSBackupDirectory).Select(r => ReportFileAsset.CreateFileAsset(r, CloudFolderCategoryType.Reports, "")).ToArray());
                                this.Logger.DebugLogInformation(string.Format("fileAssets :{0}", JsonConvert.SerializeObject(fileAssets, Formatting.Indented)));
                            }
                            catch (Exception ex)
                            {
                                // A failed download is logged and the loop moves on to the next
                                // path.
                                this.Logger.LogWarning(string.Format("Unable to download SSRS Report {0} {1}", reportFileName, ex), ex);
                            }
                        }
                    }                        
                    else
                    {
                        string sourceReportFile = reportFileName;
                        // Relative Crystal paths are resolved against _clientServerPath; rooted
                        // ones are read where they are.
                        if (!Path.IsPathRooted(reportFileName))
                        {
                            sourceReportFile = Path.Combine(_clientServerPath, sourceReportFile);
                        }
                        else
                        {
                            //Crystal not at the default location
                            reportFileName = Path.Combine(Path.GetDirectoryName(reportFileName), Path.GetFileName(reportFileName));
                        }

                        if (!File.Exists(sourceReportFile))
                            return null;
                        this.Logger.DebugLogInformation(string.Format("reportFileName :{0}", reportFileName));

                        // Maps the source path into the backup tree: "C:\Rpt\A.rpt" becomes
                        // "\Rpt\A.rpt" and then "Rpt\A.rpt" below the Crystal folder, while
                        // "\\srv\share\A.rpt" becomes "UNC_srv\share\A.rpt".
                        if (reportFileName.StartsWith("\\\\") || reportFileName.IndexOf(":", StringComparison.Ordinal) == 1)
                        {
                            var prefix = reportFileName.IndexOf(":", StringComparison.Ordinal) == 1 ? "" : "UNC_";
                            reportFileName = string.Format("{0}{1}", prefix, reportFileName.Substring(2));
                        }
                        var newPath = Path.Combine(_CrystalBackupDirectory, reportFileName.Replace("/", "\\").TrimStart('\\'));
                        var newPathDirectory = Path.GetDirectoryName(newPath);
                        this.Logger.DebugLogInformation(string.Format("newPath :{0}", newPath));
                        this.Logger.DebugLogInformation(string.Format("newPathDirectory :{0}", newPathDirectory));
                        if (!File.Exists(sourceReportFile))
                        {
                            base.LogWarning(string.Format("Crystal Report {0} does not exist.", sourceReportFile));
                            return null;
                        }
                        if (!Directory.Exists(newPathDirectory))
                        {
                            Directory.CreateDirectory(newPathDirectory);
                        }

                        // Overwrites any earlier copy, so a path referenced by several styles
                        // leaves one backup file.
                        File.Copy(sourceReportFile, newPath, true);

                        this.Logger.DebugLogInformation(string.Format("File Copied to :{0}", sourceReportFile));

                        ReportFileAsset reportFileAsset = ReportFileAsset.CreateFileAsset(newPath, CloudFolderCategoryType.Brironix, "");
                        this.Logger.DebugLogInformation(string.Format("reportFileAsset :{0}", JsonConvert.SerializeObject(reportFileAsset, Formatting.Indented)));

                        // Analysis failures are logged and the asset is still added with its
                        // copied path.
                        if (doAnalysis && _CrystalReportInstalled)
                        {
                            try
                            {
                                var crAnalysis = CrystalReportAnalysis.Analyse(newPath, true);
                                if (crAnalysis != null)
                                {
                                    reportFileAsset.NumDatabaseLinks = crAnalysis.NumDatabaseLinks;
                                    reportFileAsset.NumFormula = crAnalysis.NumFormula;
                                    reportFileAsset.NumGroups = crAnalysis.NumGroups;
                                    reportFileAsset.NumNonStandardConnections = crAnalysis.NumNonStandardConnections;
                                    reportFileAsset.NumParameterFields = crAnalysis.NumParameterFields;
                                    reportFileAsset.RecordSelectionFormula = crAnalysis.RecordSelectionFormula;
                                    reportFileAsset.NumTables = crAnalysis.NumTables;

                                    reportFileAsset.AnalysisPerformed = true;
                                }
                                else
                                {
                                    reportFileAsset.AnalysisPerformed = false;
                                }
                                this.Logger.DebugLogInformation(string.Format("crAnalysis :{0}", JsonConvert.SerializeObject(crAnalysis, Formatting.Indented)));

                            }
                            catch (Exception ex)
                            {

                                base.LogWarning(string.Format("Could not Analyse Crystal Report {0}, error: {1}", sourceReportFile, ex.Message), ex);
                            }
                        }
                        fileAssets.Add(reportFileAsset);
                    }

                }
                catch (Exception ex)
                {
                    // Logs the whole comma-separated reportPath, not just the failing item.
                    this.Logger.LogWarning(string.Format("Unable to extract report file {0} {1}", reportPath, ex.Message), ex);
                }
            }
            this.Logger.DebugLogInformation(string.Format("final fileAssets :{0}", JsonConvert.SerializeObject(fileAssets, Formatting.Indented)));
            return fileAssets.ToArray();
        }

        private void DoSSRSAnalysis(ReportAnalysis reportAnalysis, ReportData reportData, string reportServerURL)
        {
            foreach (var reportFileName in reportData.ReportStyle.Where(rs => rs.RptTypeID.Equals("SSRS") && rs.SystemFlag == false).Select(rs => rs.PrintProgram))
            {
                SSRSReportDownloader.DownloadReport(reportServerURL, reportFileName, Settings.Current.BackupDataDirectory);
            }
        }

        private void DoReportAnalysis(ReportAnalysis reportAnalysis, ReportData reportData, string reportServerURL)
        {
            ReportFileCache replacementCache;

            // The reference cache of shipped reports is chosen by version: E10 and later use one
            // fixed set, earlier versions are keyed by database level and patch level.
            if (!Settings.Current.CurrentEnvironment.IsPreE10)
            {
                replacementCache = ReportFileCache.LoadForE10();
            }
            else
            {
                var dbLevel = Settings.Current.CurrentEnvironment.DBLevel;
                replacementCache = ReportFileCache.Load(dbLevel.ToString(), Settings.Current.CurrentEnvironment.DBPatchLevel);
            }

            string baseReportDirectory = Path.Combine(_clientServerPath, "Reports");
            // Strips any trailing separator from _clientServerPath, which the Substring at the
            // relative-path step relies on to skip exactly one separator. The field keeps this
            // value for later GenerateFileAssets calls.
            _clientServerPath = Path.GetDirectoryName(baseReportDirectory);

            var sourceCache = new ReportFileCache(baseReportDirectory);
            var reportDifferences = sourceCache.Compare(replacementCache);

            var reportFiles = new List<string>();

            // reports in subfolders
            var subFolders = Directory.GetDirectories(baseReportDirectory);
            foreach (var srcFolder in subFolders)
            {
                // Every .rpt in a subfolder is taken whether or not it differs; files directly in
                // Reports are taken only when the comparison marks them Modified or Version.
                reportFiles.AddRange(Directory.GetFiles(srcFolder, "*.rpt", SearchOption.AllDirectories));
            }

            // changed reports
            reportFiles.AddRange(reportDifferences.Where(r => r.Difference == ReportDifference.DifferenceType.Modified || r.Difference == ReportDifference.DifferenceType.Version).Select(r => Path.Combine(baseReportDirectory, r.FileName)));

            this.Logger.DebugLogInformation(string.Format("reportFiles : {0}", JsonConvert.SerializeObject(reportFiles, Formatting.Indented)));

            List<Brironix.ERPAnalyser.Schema.Report> reports = new List<Brironix.ERPAnalyser.Schema.Report>();
            foreach (string reportFile in reportFiles)
            {
                // With _clientServerPath "D:\App\Server" and file
                // "D:\App\Server\Reports\AR\Inv.rpt" this gives "Reports\AR\Inv.rpt", and after
                // the next steps "Reports\AR\Inv".
                string relativeReportPath = reportFile.Substring(_clientServerPath.Length + 1);
                // the database may use / instead of \
                relativeReportPath = relativeReportPath.Replace("/", @"\");
                // Keeps the text before the first dot anywhere in the path, not only before the
                // extension.
                relativeReportPath = relativeReportPath.Contains('.') ? relativeReportPath.Split('.')[0] : relativeReportPath;
                this.Logger.DebugLogInformation(string.Format("relativeReportPath : {0}", relativeReportPath));

                // Case-insensitive substring match, so one file can match several styles, for
                // example "Reports\AR\Inv" also matches "Reports\AR\Invoice".
                var currReportStyle = reportData.ReportStyle.Where(rs => (rs.RptTypeID.Equals("Crystal", StringComparison.InvariantCultureIgnoreCase) ||
                    rs.RptTypeID.Equals("Base", StringComparison.InvariantCultureIgnoreCase) || rs.RptTypeID.Equals("SSRS", StringComparison.InvariantCultureIgnoreCase)) && rs.PrintProgram.Replace("/", @"\").IndexOf(relativeReportPath, StringComparison.InvariantCultureIgnoreCase) > -1);

                this.Logger.DebugLogInformation(string.Format("currReportStyle :{0}", JsonConvert.SerializeObject(currReportStyle, Formatting.Indented)));

                foreach (var rs in currReportStyle)
                {
                    // Styles are grouped under one report per ReportID; the first matching style
                    // sets its description and SystemReport.
                    Brironix.ERPAnalyser.Schema.Report rpt = reports.FirstOrDefault(r => r.ReportID.Equals(rs.ReportID));
                    if (rpt == null)
                    {
                        rpt = new Brironix.ERPAnalyser.Schema.Report()
                        {
                            ReportID = rs.ReportID,
                            ReportDescription = rs.RptDescription,
                            ReportType = "Standard",
                            SystemReport = rs.SystemFlag
                        };
                        reports.Add(rpt);
                        this.Logger.DebugLogInformation(string.Format("report Added :{0}", JsonConvert.SerializeObject(rpt, Formatting.Indented)));
                    }
                    var rptStyle = new Brironix.ERPAnalyser.Schema.ReportStyle { Companies = rs.CompanyList.Split('~'), PrintProgram = rs.PrintProgram, ReportType = rs.RptTypeID, RptDefID = rs.RptDefID, RptDefSystemRpt = rs.RptDefSystemRpt, RptDefDescription = rs.RptDefDescription, StyleDescription = rs.StyleDescription, StyleNum = rs.StyleNum, ReportFileAssets = GenerateFileAssets(rs.RptTypeID.ToLower() == "ssrs" ? ReportStyleType.SSRS : ReportStyleType.Crystal, rs.PrintProgram, reportServerURL, true) };
                    this.Logger.DebugLogInformation(string.Format("rptStyle :{0}", JsonConvert.SerializeObject(rptStyle, Formatting.Indented)));

                    // Companies are compared as order-independent lists; RptDefSystemRpt and the
                    // file assets are not compared, so a style differing only in those is not
                    // added again.
                    if (rpt.ReportStyles.Where(existing => existing.Companies.OrderBy(x => x).ToArray().SequenceEqual(rptStyle.Companies.OrderBy(x => x).ToArray()) && existing.PrintProgram == rptStyle.PrintProgram && existing.ReportType == rptStyle.ReportType && existing.RptDefID == rptStyle.RptDefID && existing.RptDefDescription == rptStyle.RptDefDescription &&  existing.StyleDescription == rptStyle.StyleDescription && existing.StyleNum == rptStyle.StyleNum).Count() == 0)
                    {
                        rpt.ReportStyles.Add(rptStyle);
                        this.Logger.DebugLogInformation(string.Format("rptStyle Added :{0}", JsonConvert.SerializeObject(rptStyle, Formatting.Indented)));
                    }
                }
            }
            this.Logger.DebugLogInformation(string.Format("final reports :{0}", JsonConvert.SerializeObject(reports, Formatting.Indented)));
            reportAnalysis.Custom.Reports.AddRange(reports);
        }

        #endregion Private Methods
    }
}
