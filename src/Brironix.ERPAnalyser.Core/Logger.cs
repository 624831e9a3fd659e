/*
 * Writes debug and warning messages to standard error. Debug lines and exception details appear
 * only when the current settings turn debug logging on, so Settings.Current must be set before
 * logging a debug message or a warning with an exception.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Core
{
    public class Logger
    {
        #region Public Methods

        public void DebugLogInformation(string message)
        {
            if (Settings.Current.DebugLogging)
            {
                Console.Error.WriteLine(string.Format("DEBUG: {0}", message));
            }
        }

        public void LogWarning(string message, Exception ex)
        {
            Console.Error.WriteLine(string.Format("WARNING: {0}", message));
            if (ex != null && Settings.Current.DebugLogging)
            {
                Console.Error.WriteLine(ex);
            }
        }

        #endregion Public Methods
    }
}
