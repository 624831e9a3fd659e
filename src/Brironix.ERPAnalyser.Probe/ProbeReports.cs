/*
 * Defines the object shape that System.Xml.Serialization maps a report-data XML document onto.
 * ReportData is the document root, and each of its lists gathers the repeated row elements of one
 * kind (t-RptDataDef, t-ReportStyle, t-RptDefChange and so on) found directly beneath it. Each row
 * class maps its child elements one-to-one onto properties. The classes hold data only, with no
 * behaviour or shared state.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brironix.ERPAnalyser.Probe.Reports
{
    /// <summary>
    /// The XmlRoot name applies only when this class is serialized on its own; inside ReportData
    /// the element name comes from the XmlElement on the matching list property, which uses the
    /// same name.
    /// </summary>
    [XmlRoot(ElementName = "t-CompanyReportSetting")]
    public class CompanyReportSetting
    {
        [XmlElement(ElementName = "Company")]
        public string Company { get; set; }
        [XmlElement(ElementName = "ReportTypePref")]
        public string ReportTypePref { get; set; }
        [XmlElement(ElementName = "SSRSURL")]
        public string SSRSURL { get; set; }
    }

    [XmlRoot(ElementName = "t-MenuLinkReport")]
    public class MenuLinkReport
    {
        [XmlElement(ElementName = "MenuID")]
        public string MenuID { get; set; }
        [XmlElement(ElementName = "MenuDesc")]
        public string MenuDesc { get; set; }
        [XmlElement(ElementName = "ReportType")]
        public string ReportType { get; set; }
        [XmlElement(ElementName = "Arguments")]
        public string Arguments { get; set; }
    }

    [XmlRoot(ElementName = "ReportData")]
    public class ReportData
    {
        /// <summary>
        /// The list carries XmlElement rather than XmlArray, so rows are read and written as
        /// repeated siblings directly under ReportData with no wrapping element. Their order in the
        /// list follows their order in the document, and the different row kinds may be
        /// interleaved.
        /// </summary>
        [XmlElement(ElementName = "t-RptDataDef")]
        public List<RptDataDef> RptDataDef { get; set; }

        [XmlElement(ElementName = "t-ReportStyle")]
        public List<ReportStyle> ReportStyle { get; set; }

        [XmlElement(ElementName = "t-RptDefChange")]
        public List<RptDefChange> RptDefChange { get; set; }

        [XmlElement(ElementName = "t-CompanyReportSetting")]
        public List<CompanyReportSetting> CompanyReportSetting { get; set; }

        [XmlElement(ElementName = "t-MenuLinkReport")]
        public List<MenuLinkReport> MenuLinkReport { get; set; }
        
        /// <summary>
        /// Bound to an attribute named xsi in the namespace reserved for namespace declarations, so
        /// it corresponds to an xmlns:xsi declaration on the root element rather than to ordinary
        /// data.
        /// </summary>
        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }
    }

    [XmlRoot(ElementName = "t-ReportStyle")]
    public class ReportStyle
    {
        [XmlElement(ElementName = "Company")]
        public string Company { get; set; }
        [XmlElement(ElementName = "ReportID")]
        public string ReportID { get; set; }
        /// <summary>
        /// StyleNum, ServerNum and BitFlag are non-nullable ints. An absent element leaves 0, while
        /// an element that is present but empty or non-numeric makes deserialization fail.
        /// </summary>
        [XmlElement(ElementName = "StyleNum")]
        public int StyleNum { get; set; }
        [XmlElement(ElementName = "StyleDescription")]
        public string StyleDescription { get; set; }
        [XmlElement(ElementName = "RptTypeID")]
        public string RptTypeID { get; set; }
        [XmlElement(ElementName = "PrintProgram")]
        public string PrintProgram { get; set; }
        [XmlElement(ElementName = "RptDefID")]
        public string RptDefID { get; set; }
        [XmlElement(ElementName = "CompanyList")]
        public string CompanyList { get; set; }
        [XmlElement(ElementName = "ServerNum")]
        public int ServerNum { get; set; }
        [XmlElement(ElementName = "OutputLocation")]
        public string OutputLocation { get; set; }
        [XmlElement(ElementName = "SysRowID")]
        public string SysRowID { get; set; }
        [XmlElement(ElementName = "SysRevID")]
        public string SysRevID { get; set; }
        [XmlElement(ElementName = "BitFlag")]
        public int BitFlag { get; set; }
        [XmlElement(ElementName = "OutputEDI")]
        public string OutputEDI { get; set; }
        /// <summary>
        /// SystemFlag and RptDefSystemRpt take the XML Schema boolean forms true, false, 1 and 0.
        /// Other text fails deserialization, and an absent element leaves false.
        /// </summary>
        [XmlElement(ElementName = "SystemFlag")]
        public bool SystemFlag { get; set; }
        [XmlElement(ElementName = "CGCCode")]
        public string CGCCode { get; set; }
        [XmlElement(ElementName = "RptDescription")]
        public string RptDescription { get; set; }
        [XmlElement(ElementName = "RptDefDescription")]
        public string RptDefDescription { get; set; }
        [XmlElement(ElementName = "RptDefSystemRpt")]
        public bool RptDefSystemRpt { get; set; }
    }

    [XmlRoot(ElementName = "t-RptDataDef")]
    public class RptDataDef
    {
        [XmlElement(ElementName = "Company")]
        public string Company { get; set; }
        [XmlElement(ElementName = "RptDefID")]
        public string RptDefID { get; set; }
        [XmlElement(ElementName = "RptDescription")]
        public string RptDescription { get; set; }
        [XmlElement(ElementName = "SystemRpt")]
        public bool SystemRpt { get; set; }
        [XmlElement(ElementName = "RptTypeID")]
        public string RptTypeID { get; set; }
        [XmlElement(ElementName = "DuplicateOf")]
        public string DuplicateOf { get; set; }
        [XmlElement(ElementName = "SysRowID")]
        public string SysRowID { get; set; }
        /// <summary>
        /// Here SysRevID is parsed as an integer, whereas ReportStyle keeps the element of the same
        /// name as text, so a non-numeric value fails only for this row type.
        /// </summary>
        [XmlElement(ElementName = "SysRevID")]
        public int SysRevID { get; set; }
        [XmlElement(ElementName = "BitFlag")]
        public int BitFlag { get; set; }
        [XmlElement(ElementName = "CGCCode")]
        public string CGCCode { get; set; }
        [XmlElement(ElementName = "DuplicateOfBase")]
        public string DuplicateOfBase { get; set; }
    }
    /// <summary>
    /// Every field is a string, so each value is kept as raw text with no parsing, and an empty
    /// element yields an empty string rather than an error.
    /// </summary>
    [XmlRoot(ElementName = "t-RptDefChange")]
    public class RptDefChange
    {
	[XmlElement(ElementName = "TableName")]
		public string TableName { get; set; }
	[XmlElement(ElementName = "LeftRptDefID")]
		public string LeftRptDefID { get; set; }
	[XmlElement(ElementName = "RightRptDefID")]
		public string RightRptDefID { get; set; }
	[XmlElement(ElementName = "ChangeType")]
		public string ChangeType { get; set; }
	[XmlElement(ElementName = "FieldName")]
		public string FieldName { get; set; }
	[XmlElement(ElementName = "LeftValue")]
		public string LeftValue { get; set; }
	[XmlElement(ElementName = "RightValue")]
		public string RightValue { get; set; }
	[XmlElement(ElementName = "KeyNames")]
		public string KeyNames { get; set; }
	[XmlElement(ElementName = "KeyValues")]
		public string KeyValues { get; set; }
    }

}
