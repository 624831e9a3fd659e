/*
 * Tells whether the Crystal Reports engine DLL in the program's base directory can be loaded, and
 * defines the two cloud folder categories that report file assets are filed under.
 */
#region Using Directives

using System;
using System.IO;
using System.Reflection;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Core
{
    public static class CrystalReportChecker
    {
        #region Public Properties

        /// <summary>
        /// True when the Crystal Reports engine assembly can be loaded from beside the program.
        /// </summary>
        public static bool IsInstalled
        {
            get
            {
                string engine = Path.Combine(AppContext.BaseDirectory, "CrystalDecisions.CrystalReports.Engine.dll");
                try
                {
                    // LoadFrom runs only when the file exists, and any exception from loading,
                    // such as a bad image, gives false below.
                    return File.Exists(engine) && Assembly.LoadFrom(engine) != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        #endregion Public Properties
    }

    public enum CloudFolderCategoryType
    {
        Reports,
        Brironix
    }
}
