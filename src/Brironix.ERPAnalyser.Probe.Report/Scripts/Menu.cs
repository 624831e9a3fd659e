/*
 * Maps rows of the Ice.Menu table to objects for LINQ to SQL queries, with one string property per
 * selected column; no member is marked as a primary key, so the change tracker treats these
 * objects as read-only.
 */
#region Using Directives
using System.Data.Linq;
using System.Data.Linq.Mapping;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Probe.Scripts
{
    [Table(Name = "Ice.Menu")]
    public class Menu
    {
        #region Public Properties
        /// <summary>
        /// A Column attribute with no Name binds the property to the column of the same name.
        /// </summary>
        [Column]
        public string Company { get; set; }
        [Column]
        public string MenuID { get; set; }
        [Column]
        public string MenuDesc { get; set; }
        [Column]
        public string Arguments { get; set; }
        [Column]
        public string OptionType { get; set; }
        [Column]
        public string OptionSubType { get; set; }
        #endregion Public Properties
    }
}
