/*
 * Command-line entry point. It loads settings from the first argument, runs ReportProbe over an
 * empty analysis and writes the result as indented JSON to the second argument.
 */
#region Using Directives

using System;
using System.IO;

using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Probe;
using Brironix.ERPAnalyser.Schema;

using Newtonsoft.Json;

#endregion Using Directives

namespace Brironix.ERPAnalyser
{
    public static class Program
    {
        /// <summary>
        /// Runs the Reports probe with the settings file's environment and writes the analysis as JSON.
        /// </summary>
        public static int Main(string[] args)
        {
            // Returns exit code 2 for wrong usage and 0 on success. Exceptions from loading,
            // probing or writing are not caught here.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: dotnet run --project src -- <settings.json> <analysis.json>");
                return 2;
            }
            // Settings.Load comes first because the probe's logging and scripts read
            // Settings.Current.
            Settings.Load(args[0]);
            var reportAnalysis = new ReportAnalysis();
            new ReportProbe().Run(reportAnalysis);
            File.WriteAllText(args[1], JsonConvert.SerializeObject(reportAnalysis, Formatting.Indented));
            return 0;
        }
    }
}
