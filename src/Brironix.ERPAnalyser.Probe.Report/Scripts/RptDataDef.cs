/*
 * Maps rows of Ice.RptDataDef for LINQ to SQL under a class name that differs from the table,
 * reading nine columns and carrying one extra property that the mapping never fills.
 */
#region Using Directives
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Probe.Scripts
{
    [Table(Name = "Ice.RptDataDef")]
    public class RptDataDefInternal
    {
        #region Public Properties
        [Column]
        public string Company { get; set; }

        [Column]
        public string RptDefID { get; set; }

        [Column]
        public string RptDescription { get; set; }

        /// <summary>
        /// Boolean and Guid are non-nullable, so a NULL in SystemRpt or SysRowID makes building the
        /// row object fail.
        /// </summary>
        [Column]
        public Boolean SystemRpt { get; set; }

        [Column]
        public string RptTypeID { get; set; }

        [Column]
        public string DuplicateOf { get; set; }

        [Column]
        public Guid SysRowID { get; set; }

        [Column]
        public Byte[] SysRevID { get; set; }

        [Column]
        public string CGCCode { get; set; }
        
        /// <summary>
        /// With no Column attribute, this is neither loaded nor saved by the data context and stays
        /// null until other code assigns it.
        /// </summary>
        public string DuplicateOfBase { get; set; }
        #endregion Public Properties
    }
}
