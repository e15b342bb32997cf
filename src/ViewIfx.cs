/*
 * Builds Informix catalog queries that list database views and describe a view's columns for the
 * Visual Studio data tools layer. The parameterless GetDbObject prepares server-side state in a
 * fixed order: it drops leftovers, creates a concatenating plus function and two temp tables,
 * joins each view's text segments into one row per view, then removes the function and returns a
 * command that reads the second temp table. The name-based lookup escapes its arguments with
 * EscapeLiteral and passes a WHERE clause to a private overload that queries SYSCAT.TABLES.
 * GetDbObjectDetails turns syscolumns rows into type names, length, scale, nullability and a
 * primary-key flag. customizeVSDataTableDetails then adds a blank IDENTITY column to the resulting
 * table.
 */
using System;
using System.Data;
using Microsoft.VisualStudio.Data;
using IBM.Data.Informix;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Provider.Informix
{
    /// <summary>
    /// Informix view provider on top of VSView; statements run through the base ExecuteCommand, and
    /// result commands come from the base GetSQLCommand.
    /// </summary>
    public class ViewIfx : VSView
    {
        VSConnection vsConnection;
        /// <summary>
        /// The connection is also passed to the base class; the vsConnection field keeps a second
        /// reference to it.
        /// </summary>
        public ViewIfx(VSConnection vsConnection) : base(vsConnection)
        {
            this.vsConnection = vsConnection;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a SQL string literal, for example
        /// ab'c becomes ab''c. A null value is returned as null, and string concatenation then
        /// turns it into empty text.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Enumerates views, with the view text joined from its stored segments. Each
        /// ExecuteCommand here depends on the one before it, so the statements must keep this
        /// order.
        /// </summary>
        public override VSCommand GetDbObject()
        {
            string whereClause = null;

            // With no Filter set, whereClause stays null and only the view-type condition is used;
            // both arguments name TRIM(tabname) as the column the filter tests.
            if (this.Filter != null)
            {
                whereClause = this.Filter.GetFilterString("TRIM(tabname)", "TRIM(tabname)");
            }

            // Both null and empty filter strings fall back to a clause that keeps only rows whose
            // tabtype is 'V'.
            if (whereClause == null || whereClause.Length == 0)
            {
                whereClause = " WHERE tabtype ='V' ";
            }
            else
            {
                // These are plain substring replacements over the whole clause, including any
                // quoted values in it, so text such as SYSX becomes sysX.
                whereClause = whereClause.Replace("RTRIM", "TRIM");
                whereClause = whereClause.Replace("SYS", "sys");
                // The clause goes straight after the FROM list in the aggregation query, so a
                // filter string works only when it starts with its own WHERE keyword; the
                // view-type condition is appended with "and".
                whereClause = whereClause + (" and tabtype ='V' ");
            }

            // The three drops swallow every error so that a first run, where the function and temp
            // tables do not exist yet, still goes on; they also clear leftovers from an earlier
            // call that stopped partway.
            try
            {
                base.ExecuteCommand(" Drop function plus(lvarchar, lvarchar);");
            }

            catch
            {
            }

            try
            {
                base.ExecuteCommand("drop table ifx_vs_2005_view_enum_temp1;");
            }

            catch
            {
            }

            try
            {
                base.ExecuteCommand("drop table ifx_vs_2005_view_enum_temp2;");
            }

            catch
            {
            }

            // Registers plus for lvarchar, bound to the external lvarchar_concat routine, so that
            // sum over lvarchar view text in the aggregation query has an addition to apply; this
            // must run before that query.
            base.ExecuteCommand(" create function plus(arg1 lvarchar, arg2 lvarchar) returns lvarchar with (class = 'CPU', not variant) external name '(lvarchar_concat)' language c;");
            // Copies every sysviews segment, cast to lvarchar, into the first temp table, ordered
            // by view id and then segment number.
            base.ExecuteCommand(" select tabid, seqno, viewtext::lvarchar viewtext from sysviews order by tabid asc, seqno asc into temp ifx_vs_2005_view_enum_temp1; ");
            // Groups the segments per view and joins them to systables for owner and name.
            // VIEWCHECK, QUALIFIER and REMARKS are blank constants and COLCOUNT is always 1, which
            // keeps the result in the column shape the caller reads.
            base.ExecuteCommand(" select TRIM(t.owner) as \"TABSCHEMA\", t.tabname as \"TABNAME\", ' ' as \"VIEWCHECK\", ' ' as \"QUALIFIER\", sum(v.viewtext) as \"TEXT\", 1 as \"COLCOUNT\", ' ' as \"REMARKS\" from informix.systables as t, ifx_vs_2005_view_enum_temp1 as v " + whereClause + " and v.tabid=t.tabid group by v.tabid, t.owner, t.tabname into temp ifx_vs_2005_view_enum_temp2;");
            // Only the function is removed; both temp tables stay, because the returned command
            // still reads the second one, and they are dropped at the start of the next call.
            base.ExecuteCommand(" Drop function plus(lvarchar, lvarchar);");
            // The returned command is not run here; it reads the second temp table when the caller
            // executes it.
            return base.GetSQLCommand(" select * from ifx_vs_2005_view_enum_temp2;");
        }

        /// <summary>
        /// Queries SYSCAT.TABLES with the caller's clause put right after FROM, so the clause must
        /// supply its own WHERE keyword; rows are ordered by table name, then schema.
        /// </summary>
        VSCommand GetDbObject(string whereClause)
        {
            return GetSQLCommand(
                "SELECT "
                + "RTRIM(TABSCHEMA) as \"TABSCHEMA\", "
                + "RTRIM(TABNAME) as \"TABNAME\", "
                + "TYPE as \"TYPE\", "
                + "TBSPACE as \"TBSPACE\", "
                + "COLCOUNT as \"COLCOUNT\", "
                + "REMARKS as \"REMARKS\" "
                + "FROM SYSCAT.TABLES "
                + whereClause
                + " ORDER BY \"TABNAME\", \"TABSCHEMA\""
            );
        }

        public override VSCommand GetDbObject(string schemaName, string uniqueName)
        {
            // Both values go through EscapeLiteral before they are quoted, so a quote inside a
            // name cannot end the literal early.
            string whereClause = " where tabschema='" + EscapeLiteral(schemaName) + "'" + "and tabname = '" + EscapeLiteral(uniqueName) + "'";
            return GetDbObject(whereClause);
        }

        public override VSCommand GetDbObjectDetails(string schemaName, string uniqueName)
        {
            // An empty or null schema or name is traced as an error on two channels and then
            // raised as an ArgumentException; no query is built.
            if (schemaName == null || schemaName.Length == 0 || uniqueName == null || uniqueName.Length == 0)
            {
                VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.VSCONNECTION).TraceError, "ArgumentException: GetDbObjectDetails");
                VsaiDB2Trace.FncData(729, TraceStatus.Error, "ArgumentException: GetDbObjectDetails");
                throw new ArgumentException("GetDbObjectDetails");
            }
            else
            {
                // systables is filtered by table name only; schemaName is used as constant output
                // in the TABSCHEMA and UDSCHEMA columns.
                string filterString = " where tabname = '" + EscapeLiteral(uniqueName) + "'";

                // The query reads syscolumns under alias c. For TYPENAME, extended types
                // (extended_id above zero and coltype 40, 296, 41 or 297) take the upper-cased
                // name from sysxtdtypes; other types first drop 256 from coltype values above 255
                // and then pass through the DECODE list. For example, coltype 258 becomes 2,
                // giving INTEGER, and NULLS 'N'. For coltype 5, 261, 8 or 264, LENGTH is
                // collength/256 and SCALE is collength mod 256, so collength 4098 gives LENGTH 16
                // and SCALE 2; other types keep the raw collength and scale 0. KEYSEQ is '1' when
                // the column is among the parts of an index tied to a 'P' constraint on the table,
                // and '-1' otherwise.
                return this.GetSQLCommand(
                "select '"
                + EscapeLiteral(schemaName)
                + "' as \"TABSCHEMA\" , "
                + Environment.NewLine
                + "'"
                + EscapeLiteral(uniqueName)
                + "' as \"TABNAME\", "
                + Environment.NewLine
                + "TRIM(colname) as \"COLNAME\", "
                + Environment.NewLine
                + "colno as \"COLNO\", "
                + Environment.NewLine
                + "coltype as \"TYPESCHEMA\", "
                + Environment.NewLine

                + " (CASE WHEN "
                + Environment.NewLine
                + "                          ( extended_id > 0 AND coltype IN (40, 296, 41, 297) )                           "
                + Environment.NewLine
                + "                          THEN                              "
                + Environment.NewLine
                + "                          (SELECT UPPER(x.name) FROM sysxtdtypes x "
                + Environment.NewLine
                + "                          WHERE c.extended_id=x.extended_id                         "
                + Environment.NewLine
                + "                          ) ELSE"
                + Environment.NewLine
                + "     DECODE((CASE WHEN coltype > 255 THEN coltype-256 else coltype end),"
                + Environment.NewLine
                + "        0,'CHAR', "
                + Environment.NewLine
                + "        1,'SMALLINT', "
                + Environment.NewLine
                + "        2,'INTEGER', "
                + Environment.NewLine
                + "        3,'FLOAT', "
                + Environment.NewLine
                + "        4,'SMALLFLOAT', "
                + Environment.NewLine
                + "        5,'DECIMAL', "
                + Environment.NewLine
                + "        6,'SERIAL', "
                + Environment.NewLine
                + "        7,'DATE', "
                + Environment.NewLine
                + "        8,'MONEY', "
                + Environment.NewLine
                + "        9,'NULL', "
                + Environment.NewLine
                + "       10,'DATETIME', "
                + Environment.NewLine
                + "       11,'BYTE', "
                + Environment.NewLine
                + "       12,'TEXT', "
                + Environment.NewLine
                + "       13,'VARCHAR', "
                + Environment.NewLine
                + "       14,'INTERVAL', "
                + Environment.NewLine
                + "       15,'NCHAR', "
                + Environment.NewLine
                + "       16,'NVARCHAR', "
                + Environment.NewLine
                + "       17,'INT8', "
                + Environment.NewLine
                + "       18,'SERIAL8', "
                + Environment.NewLine
                + "       19,'SET', "
                + Environment.NewLine
                + "       20,'MULTISET', "
                + Environment.NewLine
                + "       21,'LIST', "
                + Environment.NewLine
                + "       22,'ROW', "
                + Environment.NewLine
                + "       23,'COLLECTION', "
                + Environment.NewLine
                + "       24,'ROWREF', "
                + Environment.NewLine
                + "       40,'Variable-length opaque type', "
                + Environment.NewLine
                + "       41,'UDTFIXED', "
                + Environment.NewLine
                + "       42,'REFSER8', "
                + Environment.NewLine
                + "       43,'LVARCHAR', "
                + Environment.NewLine
                + "       44,'SENDRECV', "
                + Environment.NewLine
                + "       45,'BOOLEAN', "
                + Environment.NewLine
                + "       46,'IMPEXP', "
                + Environment.NewLine
                + "       47,'IMPEXPBIN', "
                + Environment.NewLine
                + "       48,'UDRDEFAULT', "
                + Environment.NewLine
                + "       49,'DBSENDRECV', "
                + Environment.NewLine
                + "       50,'SRVSENDRECV', "
                + Environment.NewLine
                + "       51,'UNKNOWN', "
                + Environment.NewLine
                + "     4118,'Named ROW'  "
                + Environment.NewLine
                + "     )        "
                + Environment.NewLine
                + "     END      "
                + Environment.NewLine
                + " ) AS \"TYPENAME\", "
                + Environment.NewLine
                + "(CASE WHEN coltype = 5 OR coltype = 261 OR coltype = 8 OR coltype = 264"
                + Environment.NewLine
                + "THEN"
                + Environment.NewLine
                + "         CAST(collength/256 as INT)"
                + Environment.NewLine
                + "ELSE"
                + Environment.NewLine
                + "         collength"
                + Environment.NewLine
                + "END) as \"LENGTH\", "
                + Environment.NewLine
                + "'"
                + EscapeLiteral(schemaName.Trim())
                + "' as \"UDSCHEMA\", "
                + Environment.NewLine
                + "DECODE((CASE WHEN coltype > 255 THEN coltype-256 else coltype end), "
                + Environment.NewLine
                + "        0,'CHAR', "
                + Environment.NewLine
                + "        1,'SMALLINT', "
                + Environment.NewLine
                + "        2,'INTEGER', "
                + Environment.NewLine
                + "        3,'FLOAT', "
                + Environment.NewLine
                + "        4,'SMALLFLOAT', "
                + Environment.NewLine
                + "        5,'DECIMAL', "
                + Environment.NewLine
                + "        6,'SERIAL', "
                + Environment.NewLine
                + "        7,'DATE', "
                + Environment.NewLine
                + "        8,'MONEY', "
                + Environment.NewLine
                + "        9,'NULL', "
                + Environment.NewLine
                + "       10,'DATETIME', "
                + Environment.NewLine
                + "       11,'BYTE', "
                + Environment.NewLine
                + "       12,'TEXT', "
                + Environment.NewLine
                + "       13,'VARCHAR', "
                + Environment.NewLine
                + "       14,'INTERVAL', "
                + Environment.NewLine
                + "       15,'NCHAR', "
                + Environment.NewLine
                + "       16,'NVARCHAR', "
                + Environment.NewLine
                + "       17,'INT8', "
                + Environment.NewLine
                + "       18,'SERIAL8', "
                + Environment.NewLine
                + "       19,'SET', "
                + Environment.NewLine
                + "       20,'MULTISET', "
                + Environment.NewLine
                + "       21,'LIST', "
                + Environment.NewLine
                + "       22,'ROW', "
                + Environment.NewLine
                + "       23,'COLLECTION', "
                + Environment.NewLine
                + "       24,'ROWREF', "
                + Environment.NewLine
                + "       40,'Variable-length opaque type', "
                + Environment.NewLine
                + "       41,'UDTFIXED', "
                + Environment.NewLine
                + "       42,'REFSER8', "
                + Environment.NewLine
                + "       43,'LVARCHAR', "
                + Environment.NewLine
                + "       44,'SENDRECV', "
                + Environment.NewLine
                + "       45,'BOOLEAN', "
                + Environment.NewLine
                + "       46,'IMPEXP', "
                + Environment.NewLine
                + "       47,'IMPEXPBIN', "
                + Environment.NewLine
                + "       48,'UDRDEFAULT', "
                + Environment.NewLine
                + "       49,'DBSENDRECV', "
                + Environment.NewLine
                + "       50,'SRVSENDRECV', "
                + Environment.NewLine
                + "       51,'UNKNOWN', "
                + Environment.NewLine
                + "     4118,'Named ROW'  "
                + Environment.NewLine
                + "     ) AS \"SOURCETYPE\", "
                + Environment.NewLine
                + "(CASE WHEN coltype = 5 OR coltype = 261 OR coltype = 8 OR coltype = 264 "
                + Environment.NewLine
                + "THEN "
                + Environment.NewLine
                + "      MOD(collength,256) "
                + Environment.NewLine
                + "ELSE "
                + Environment.NewLine
                + "       0 "
                + Environment.NewLine
                + "END) as \"SCALE\", "
                + Environment.NewLine
                + "' ' as \"CODEPAGE\", "
                + Environment.NewLine
                + "(CASE WHEN coltype > 255 "
                + Environment.NewLine
                + "THEN  "
                + Environment.NewLine
                + "'N'  "
                + Environment.NewLine
                + "ELSE  "
                + Environment.NewLine
                + "'Y'  "
                + Environment.NewLine
                + "END) as \"NULLS\", "
                + Environment.NewLine
                + "(CASE WHEN EXISTS "
                + Environment.NewLine
                + "             (SELECT syscolumns.colname FROM syscolumns, sysindexes, sysconstraints                     "
                + Environment.NewLine
                + "                     WHERE sysconstraints.constrtype = 'P' AND syscolumns.tabid = c.tabid                           "
                + Environment.NewLine
                + "                         AND syscolumns.colname = c.colname AND syscolumns.colno                           "
                + Environment.NewLine
                + "                         IN (part1, part2, part3, part4, part5, part6, part7, part8,                               "
                + Environment.NewLine
                + "                             part9, part10, part11, part12, part13, part14, part15, part16) "
                + Environment.NewLine
                + "                         AND sysconstraints.idxname = sysindexes.idxname AND syscolumns.tabid = sysindexes.tabid)      " 
                + Environment.NewLine
                + "THEN '1' "
                + Environment.NewLine
                + "ELSE"
                + Environment.NewLine
                + " '-1' "
                + Environment.NewLine
                + "END) AS \"KEYSEQ\",  "
                + Environment.NewLine
                + "' ' as \"REMARKS\" "
                + Environment.NewLine

                + " from informix.syscolumns c where tabid = (select tabid from informix.systables "
                + filterString
                + ")"
                );
            }
        }
        /// <summary>
        /// A null table name is replaced with empty text before the SQL is returned.
        /// </summary>
        private string GetIxColsSql(string tableName)
        {
            if (tableName == null)
            {
                tableName = "";
            }

            // Reads column rows from sys.syscolumns whose referenceid matches a tableid from
            // sys.systables; only the column name, column number and data type come from the
            // catalog, and the other output columns are fixed constants.
            return "select  referenceid as \"TABSCHEMA\", referenceid as \"TABNAME\",RTRIM(columnname) as \"COLNAME\",  columnnumber as \"COLNO\",  columndatatype as \"TYPESCHEMA\", columndatatype as \"TYPENAME\", 0 as \"LENGTH\", 'd' as \"UDSCHEMA\", 'd' as \"SOURCETYPE\", 0 as \"SCALE\", 'd' as \"CODEPAGE\",'d' as \"NULLS\", 0 as \"KEYSEQ\", 'd' as \"REMARKS\"  from sys.syscolumns where referenceid = (select tableid from sys.systables where tablename = 'T')"
                ;
        }

        /// <summary>
        /// A null table raises ArgumentException. Otherwise the base customization runs first, and
        /// the IDENTITY column is added after it.
        /// </summary>
        protected override void customizeVSDataTableDetails(ref DataTable dt)
        {
            if (dt == null)
            {
                throw new ArgumentException("customizeVSDataTable");
            }
            else
            {
                base.customizeVSDataTableDetails(ref dt);
                // The presence check avoids adding IDENTITY twice, which DataColumnCollection
                // rejects with an exception, when the base step or an earlier pass has already
                // created it.
                if (dt.Columns["IDENTITY"] == null)
                {
                    dt.Columns.Add("IDENTITY");
                }

                // Every row gets an empty IDENTITY string, overwriting any value already in that
                // column, because the Informix queries here report no identity information.
                foreach (DataRow row in dt.Rows)
                {
                    row["IDENTITY"] = "";
                }
            }
        }
    }
}
