-- Stand-in for the ERP's Ice database (SQL Server) on MariaDB: the tables and columns that the
-- Reports probe script reads, and the key dictionary (zKey, zKeyField) of the report definition tables.
-- Text columns are NOT NULL DEFAULT '' as in the ERP. Safe to load again: nothing is dropped.
CREATE DATABASE IF NOT EXISTS Ice;
USE Ice;

CREATE TABLE IF NOT EXISTS SysCompany (Company VARCHAR(8) NOT NULL PRIMARY KEY, ReportTypePref VARCHAR(8) NOT NULL DEFAULT '',
    SSRSBaseURL VARCHAR(200) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS Menu (Company VARCHAR(8) NOT NULL DEFAULT '', MenuID VARCHAR(12) NOT NULL, MenuDesc VARCHAR(60) NOT NULL DEFAULT '',
    Arguments VARCHAR(500) NOT NULL DEFAULT '', OptionType VARCHAR(2) NOT NULL DEFAULT '', OptionSubType VARCHAR(2) NOT NULL DEFAULT '',
    PRIMARY KEY (Company, MenuID));
CREATE TABLE IF NOT EXISTS RptDataDef (Company VARCHAR(8) NOT NULL DEFAULT '', RptDefID VARCHAR(50) NOT NULL, RptDescription VARCHAR(60) NOT NULL DEFAULT '',
    SystemRpt TINYINT(1) NOT NULL DEFAULT 0, RptTypeID VARCHAR(10) NOT NULL DEFAULT '', DuplicateOf VARCHAR(50) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', CGCCode VARCHAR(30) NOT NULL DEFAULT '',
    PRIMARY KEY (Company, RptDefID));
CREATE TABLE IF NOT EXISTS Report (ReportID VARCHAR(20) NOT NULL PRIMARY KEY, RptDescription VARCHAR(60) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS ReportStyle (Company VARCHAR(8) NOT NULL DEFAULT '', ReportID VARCHAR(20) NOT NULL, StyleNum INT NOT NULL DEFAULT 0,
    StyleDescription VARCHAR(60) NOT NULL DEFAULT '', RptTypeID VARCHAR(10) NOT NULL DEFAULT '', PrintProgram VARCHAR(200) NOT NULL DEFAULT '',
    RptDefID VARCHAR(50) NOT NULL DEFAULT '', CompanyList VARCHAR(200) NOT NULL DEFAULT '', ServerNum INT NOT NULL DEFAULT 0,
    OutputLocation VARCHAR(20) NOT NULL DEFAULT '', SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID VARCHAR(20) NOT NULL DEFAULT '',
    OutputEDI VARCHAR(60) NOT NULL DEFAULT '', SystemFlag TINYINT(1) NOT NULL DEFAULT 0, CGCCode VARCHAR(30) NOT NULL DEFAULT '',
    PRIMARY KEY (Company, ReportID, StyleNum));
CREATE TABLE IF NOT EXISTS zKey (DataTableID VARCHAR(40) NOT NULL, IsPrimaryKey TINYINT(1) NOT NULL DEFAULT 0, KeyID VARCHAR(40) NOT NULL,
    PRIMARY KEY (DataTableID, KeyID));
CREATE TABLE IF NOT EXISTS zKeyField (DataTableID VARCHAR(40) NOT NULL, KeyID VARCHAR(40) NOT NULL, Seq INT NOT NULL, FieldName VARCHAR(40) NOT NULL,
    PRIMARY KEY (DataTableID, KeyID, Seq));

-- the report definition tables: RptDefID, their key fields, a value field or two, SysRowID, SysRevID
CREATE TABLE IF NOT EXISTS RptCalcField (RptDefID VARCHAR(50) NOT NULL, DataTableID VARCHAR(40) NOT NULL, FieldName VARCHAR(40) NOT NULL,
    FieldLabel VARCHAR(60) NOT NULL DEFAULT '', Formula VARCHAR(500) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, DataTableID, FieldName));
CREATE TABLE IF NOT EXISTS RptExclude (RptDefID VARCHAR(50) NOT NULL, DataTableID VARCHAR(40) NOT NULL, FieldName VARCHAR(40) NOT NULL,
    Excluded TINYINT(1) NOT NULL DEFAULT 1,
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, DataTableID, FieldName));
CREATE TABLE IF NOT EXISTS RptLinkTable (RptDefID VARCHAR(50) NOT NULL, DataTableID VARCHAR(40) NOT NULL,
    Description VARCHAR(60) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, DataTableID));
CREATE TABLE IF NOT EXISTS RptLinkField (RptDefID VARCHAR(50) NOT NULL, DataTableID VARCHAR(40) NOT NULL, FieldName VARCHAR(40) NOT NULL,
    FieldLabel VARCHAR(60) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, DataTableID, FieldName));
CREATE TABLE IF NOT EXISTS RptLiterals (RptDefID VARCHAR(50) NOT NULL, LiteralID VARCHAR(40) NOT NULL,
    LiteralText VARCHAR(200) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, LiteralID));
CREATE TABLE IF NOT EXISTS RptRelation (RptDefID VARCHAR(50) NOT NULL, RelationID VARCHAR(40) NOT NULL,
    ParentTableID VARCHAR(40) NOT NULL DEFAULT '', ChildTableID VARCHAR(40) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, RelationID));
CREATE TABLE IF NOT EXISTS RptRelationField (RptDefID VARCHAR(50) NOT NULL, RelationID VARCHAR(40) NOT NULL, Seq INT NOT NULL,
    ParentFieldName VARCHAR(40) NOT NULL DEFAULT '', ChildFieldName VARCHAR(40) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, RelationID, Seq));
CREATE TABLE IF NOT EXISTS RptRule (RptDefID VARCHAR(50) NOT NULL, RuleID VARCHAR(40) NOT NULL,
    Description VARCHAR(60) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, RuleID));
CREATE TABLE IF NOT EXISTS RptRuleCond (RptDefID VARCHAR(50) NOT NULL, RuleID VARCHAR(40) NOT NULL, Seq INT NOT NULL,
    FieldName VARCHAR(40) NOT NULL DEFAULT '', CompareValue VARCHAR(200) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, RuleID, Seq));
CREATE TABLE IF NOT EXISTS RptTable (RptDefID VARCHAR(50) NOT NULL, DataTableID VARCHAR(40) NOT NULL,
    Description VARCHAR(60) NOT NULL DEFAULT '', ZDataTableID VARCHAR(40) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, DataTableID));
CREATE TABLE IF NOT EXISTS RptWhereItem (RptDefID VARCHAR(50) NOT NULL, DataTableID VARCHAR(40) NOT NULL, Seq INT NOT NULL,
    FieldName VARCHAR(40) NOT NULL DEFAULT '', CompareValue VARCHAR(200) NOT NULL DEFAULT '',
    SysRowID CHAR(36) NOT NULL DEFAULT (UUID()), SysRevID BINARY(8) NOT NULL DEFAULT '', PRIMARY KEY (RptDefID, DataTableID, Seq));

INSERT IGNORE INTO zKey (DataTableID, IsPrimaryKey, KeyID) VALUES
    ('RptCalcField', 1, 'PK'), ('RptExclude', 1, 'PK'), ('RptLinkTable', 1, 'PK'), ('RptLinkField', 1, 'PK'),
    ('RptLiterals', 1, 'PK'), ('RptRelation', 1, 'PK'), ('RptRelationField', 1, 'PK'), ('RptRule', 1, 'PK'),
    ('RptRuleCond', 1, 'PK'), ('RptTable', 1, 'PK'), ('RptWhereItem', 1, 'PK');
INSERT IGNORE INTO zKeyField (DataTableID, KeyID, Seq, FieldName) VALUES
    ('RptCalcField', 'PK', 1, 'RptDefID'), ('RptCalcField', 'PK', 2, 'DataTableID'), ('RptCalcField', 'PK', 3, 'FieldName'),
    ('RptExclude', 'PK', 1, 'RptDefID'), ('RptExclude', 'PK', 2, 'DataTableID'), ('RptExclude', 'PK', 3, 'FieldName'),
    ('RptLinkTable', 'PK', 1, 'RptDefID'), ('RptLinkTable', 'PK', 2, 'DataTableID'),
    ('RptLinkField', 'PK', 1, 'RptDefID'), ('RptLinkField', 'PK', 2, 'DataTableID'), ('RptLinkField', 'PK', 3, 'FieldName'),
    ('RptLiterals', 'PK', 1, 'RptDefID'), ('RptLiterals', 'PK', 2, 'LiteralID'),
    ('RptRelation', 'PK', 1, 'RptDefID'), ('RptRelation', 'PK', 2, 'RelationID'),
    ('RptRelationField', 'PK', 1, 'RptDefID'), ('RptRelationField', 'PK', 2, 'RelationID'), ('RptRelationField', 'PK', 3, 'Seq'),
    ('RptRule', 'PK', 1, 'RptDefID'), ('RptRule', 'PK', 2, 'RuleID'),
    ('RptRuleCond', 'PK', 1, 'RptDefID'), ('RptRuleCond', 'PK', 2, 'RuleID'), ('RptRuleCond', 'PK', 3, 'Seq'),
    ('RptTable', 'PK', 1, 'RptDefID'), ('RptTable', 'PK', 2, 'DataTableID'),
    ('RptWhereItem', 'PK', 1, 'RptDefID'), ('RptWhereItem', 'PK', 2, 'DataTableID'), ('RptWhereItem', 'PK', 3, 'Seq');
