/*
 * Base for probes that fill in a ReportAnalysis. Run writes the probe's name as a debug line and
 * then hands the analysis to the subclass's RunInternal. Each probe builds its own Logger in the
 * constructor. Its warnings are prefixed with the probe name, so a probe named X writes "WARNING:
 * X probe: message".
 */
#region Using Directives

using System;

using Brironix.ERPAnalyser.Schema;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Core
{
    public abstract class ProbeBase
    {
        #region Constructors

        protected ProbeBase()
        {
            Logger = new Logger();
        }

        #endregion Constructors

        #region Public Properties

        public abstract string ProbeName { get; }

        public Logger Logger { get; private set; }

        #endregion Public Properties

        #region Public Methods

        public void Run(ReportAnalysis reportAnalysis)
        {
            this.Logger.DebugLogInformation(string.Format("Running probe {0}", ProbeName));
            RunInternal(reportAnalysis);
        }

        #endregion Public Methods

        #region Protected Methods

        protected abstract void RunInternal(ReportAnalysis reportAnalysis);

        protected void LogWarning(string message)
        {
            // With no exception, nothing beyond the message line is written, even when debug
            // logging is on.
            LogWarning(message, null);
        }

        protected void LogWarning(string message, Exception ex)
        {
            this.Logger.LogWarning(string.Format("{0} probe: {1}", ProbeName, message), ex);
        }

        #endregion Protected Methods
    }
}
