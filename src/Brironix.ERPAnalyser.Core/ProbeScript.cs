/*
 * Base type and marker attribute for probe scripts. Utils.RunProbeScript finds a subclass marked
 * [ProbeScript(name)] by that name, sets Db to an open DataContext and then calls Run for the
 * result.
 */
#region Using Directives

using System;
using System.Data.Linq;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Core
{
    public abstract class ProbeScript<T>
    {
        #region Public Properties

        public DataContext Db { get; set; }

        #endregion Public Properties

        #region Public Methods

        public abstract T Run();

        #endregion Public Methods
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ProbeScriptAttribute : Attribute
    {
        #region Constructors

        public ProbeScriptAttribute(string name)
        {
            Name = name;
        }

        #endregion Constructors

        #region Public Properties

        public string Name { get; private set; }

        #endregion Public Properties
    }
}
