/*
 * Maps the Ice.SysCompany table for LINQ to SQL, reading Company, ReportTypePref and SSRSBaseURL
 * as strings from the columns of the same names.
 */
#region Using Directives
using System.Data.Linq;
using System.Data.Linq.Mapping;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Probe.Scripts
{
    [Table(Name = "Ice.SysCompany")]
    public class SysCompany
    {
        #region Public Properties
        [Column]
        public string Company { get; set; }

        [Column]
        public string ReportTypePref { get; set; }

        [Column]
        public string SSRSBaseURL { get; set; }

        #endregion Public Properties
    }
}
