/*
 * Holds the program's settings. Load reads them from a JSON file and stores them in the static
 * Current, which the logger and the probe-script runner read. EnvironmentSettings describes the
 * ERP environment; its two level checks are computed and left out of the JSON.
 */
#region Using Directives

using System.IO;

using Newtonsoft.Json;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Core
{
    public class Settings
    {
        #region Public Properties

        public static Settings Current { get; set; }

        public string BackupDataDirectory { get; set; }

        public bool DebugLogging { get; set; }

        public EnvironmentSettings CurrentEnvironment { get; set; }

        #endregion Public Properties

        #region Public Methods

        public static Settings Load(string path)
        {
            Current = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path));
            return Current;
        }

        #endregion Public Methods
    }

    public class EnvironmentSettings
    {
        #region Public Properties

        public decimal DBLevel { get; set; }

        public string DBPatchLevel { get; set; }

        public string ProgRootDir { get; set; }

        public string ServerDirectory { get; set; }

        public string SSRLBaseUrl { get; set; }

        public string SQLDefaultConnectionString { get; set; }

        [JsonIgnore]
        public bool IsPreE10
        {
            get { return DBLevel < 10; }
        }

        [JsonIgnore]
        public bool IsE10
        {
            // Truncate drops the fraction, so levels 10.0 through 10.9 count as E10 while 11 does
            // not; below 10, such as 9.5, is pre-E10.
            get { return decimal.Truncate(DBLevel) == 10; }
        }

        #endregion Public Properties
    }
}
