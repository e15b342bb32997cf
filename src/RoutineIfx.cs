/*
 * Builds two session temp tables that describe Informix routines. BuildRoutineTable copies catalog
 * rows for routines of one isproc kind into a temp table, joined with language, documentation,
 * creation text and grants, and then fills in each routine's return-column count.
 * BuildRoutineDetailsTable rebuilds each selected routine's source from its ordered body chunks,
 * parses it with SqlPatterns.RoutinePattern and inserts one row per parameter and per return
 * column. Both name their table from the process id and the current thread's hash code, drop any
 * table of that name first, and return the name through an out parameter. QuoteLiteral escapes the
 * values that are spliced into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace IBM.Data.Tools.Provider.Informix
{
    public class RoutineIfx
    {
        #region Internal Methods

        /// <summary>
        /// Fills a temp table with one row per routine whose isproc flag equals isProc, then sets
        /// numRetCols from the commas outside brackets in ret_types. The table name is returned
        /// through tempRoutineList.
        /// </summary>
        internal static void BuildRoutineTable(DbConnection conn, char isProc, out string tempRoutineList)
        {
            DbCommand sqlCmd, sqlCmd2;
            DbParameter sqlParm1, sqlParm2;
            DbDataReader dr = null;
            string retTypeList = "";

            // For process 4120 and thread hash 9 the name is "_vsiRoutines4120_9". A second call
            // on the same thread produces the same name, which is why the drop below comes first.
            tempRoutineList = "_vsiRoutines" + Process.GetCurrentProcess().Id + "_" + System.Threading.Thread.CurrentThread.GetHashCode();
            sqlCmd = conn.CreateCommand();

            // Removing a leftover table keeps the "into temp" below from failing. An error whose
            // message contains SQLSTATE 42S02, table not found, is the normal first-call case and
            // is swallowed; every other error is rethrown.
            try
            {
                sqlCmd.CommandText = "drop table " + tempRoutineList;
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e2)
            {
                if (!e2.Message.Contains("42S02"))
                    throw e2;
            }

            try
            {
                // sysroutinelangs, both sysprocbody aliases and sysprocauth are OUTER tables, so a
                // routine with no language row, body rows or grants still appears, with nulls in
                // those columns. b1 keeps the 'D' rows and b2 the 'E' rows, and a routine with
                // several grant rows gives one row per grant. The mode filter keeps only rows
                // whose mode contains an uppercase letter, and numRetCols is seeded with 0.
                sqlCmd.CommandText =
                    "select\n" +
                    "    p.procid,\n" +
                    "    trim(trailing ' ' from p.owner)  as owner,\n" +
                    "    p.procname,\n" +
                    "    nvl(p.specificname, p.procname)  as specificname,\n" +
                    "    p.externalname, \n" +
                    "    p.mode, \n" +
                    "    p.numargs,\n" +
                    "    0 as numRetCols, \n" +
                    "    trim(trailing ' ' from rl.langname)            as langname,\n" +
                    "    p.paramstyle             as paramstyle,\n" +
                    "    p.isproc,\n" +
                    "    ifx_param_types(p.procid) as \"param_types\",\n" +
                    "    ifx_param_ids(p.procid)   as \"param_ids\",\n" +
                    "    ifx_ret_types(p.procid)   as \"ret_types\",\n" +
                    "    ifx_ret_ids(p.procid)     as \"ret_ids\" ,\n" +
                    "    trim(trailing ' ' from b1.data) as documentation ,\n" +
                    "    trim(trailing ' ' from b2.data) as creation_time ,\n" +
                    "    trim(trailing ' ' from pa.grantor) as grantor,\n" +
                    "    trim(trailing ' ' from pa.grantee) as grantee,\n" +
                    "    pa.procauth\n" +
                    "from \n" +
                    "    informix.sysprocedures p, \n" +
                    "    outer informix.sysroutinelangs rl, \n" +
                    "    outer informix.sysprocbody b1, \n" +
                    "    outer informix.sysprocbody b2, \n" +
                    "    outer informix.sysprocauth pa \n" +
                    "where \n" +
                    "    rl.langid = p.langid \n" +
                    "    and p.isproc = '" + QuoteLiteral(isProc.ToString()) + "' \n" +
                    "    and b1.procid = p.procid\n" +
                    "    and b2.procid = p.procid\n" +
                    "    and (b1.datakey is null or b1.datakey = 'D') \n" +
                    "    and (b2.datakey is null or b2.datakey = 'E') \n" +
                    "    and pa.procid = p.procid\n" +
                    "    and p.mode != lower(p.mode) \n" +
                    "into temp " + tempRoutineList;
                // Select into temp creates and fills the table in one statement, so its column
                // types follow the select list.
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e1) { throw e1; }

            try
            {
                // A second command is needed because sqlCmd is busy with the open reader while
                // these updates run on the same connection.
                sqlCmd2 = conn.CreateCommand();
                // The ? markers are positional and bound in the order the parameters are added:
                // sqlParm1 is the count and sqlParm2 is the procid.
                sqlCmd2.CommandText = "update " + tempRoutineList + " set numRetCols = ? where procid = ?";

                sqlParm1 = sqlCmd2.CreateParameter();
                sqlCmd2.Parameters.Add(sqlParm1);
                sqlParm2 = sqlCmd2.CreateParameter();
                sqlCmd2.Parameters.Add(sqlParm2);

                sqlCmd.CommandText = "select procid, ret_types from " + tempRoutineList;

                dr = sqlCmd.ExecuteReader();
                int count = 0;
                while (dr.Read())
                {
                    string[] rtnTypes;

                    count++;
                    // Every row with this procid is updated, so the extra rows a routine gets from
                    // multiple grants just repeat the same update.
                    sqlParm2.Value = dr.GetInt32(0);
                    retTypeList = dr.GetString(1);
                    // An empty ret_types leaves numRetCols at the 0 set by the select. Otherwise
                    // the count is commas outside brackets plus one, for example
                    // "decimal(12,2),char(10)" gives 2.
                    if (retTypeList.Length > 0)
                    {
                        // The lookahead rejects a comma when a ")" comes before any "(" later in
                        // the string; this is how commas inside a type's parentheses are skipped.
                        rtnTypes = Regex.Split(retTypeList, @",(?![^(]*\))");
                        sqlParm1.Value = rtnTypes.Length;

                        sqlCmd2.ExecuteNonQuery();
                    }
                }
                // Closed here on success; the finally block closes it again on either path.
                dr.Close();
            }
            catch (Exception e3) { throw e3; }
            finally { if (dr != null) dr.Close(); }
        }


        /// <summary>
        /// Parses the body text of each routine selected by RoutineList and inserts one row per
        /// parameter and per return column into a new temp table. RoutineList is
        /// spliced into the WHERE clause and must supply the first condition without a leading
        /// "and".
        /// </summary>
        internal static void BuildRoutineDetailsTable(
           DbConnection conn,
           string RoutineList,
           out string tempRoutineDetails
        )
        {
            DbCommand sqlCmd;
            DbParameter sqlParm1, sqlParm2, sqlParm3, sqlParm4, sqlParm5, sqlParm6, sqlParm7;
            DbDataReader dr = null;
            // Owner, name, specific name and body text of each routine, in procid order.
            List<string[]> routines = new List<string[]>();

            // Uses the same naming scheme as BuildRoutineTable with its own prefix, so both tables
            // can exist together for one thread.
            tempRoutineDetails = "_vsiRoutineDetails" + Process.GetCurrentProcess().Id + "_" + System.Threading.Thread.CurrentThread.GetHashCode();
            sqlCmd = conn.CreateCommand();

            // As in BuildRoutineTable, a missing table (42S02) is ignored and any other drop error
            // is rethrown.
            try
            {
                sqlCmd.CommandText = "drop table " + tempRoutineDetails;
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e2)
            {
                if (!e2.Message.Contains("42S02"))
                    throw e2;
            }

            try
            {
                // The xtdtypes columns are nullable and the inserts below always fill them with
                // null; codepage is always 0.
                sqlCmd.CommandText =
                    "create temp table " + tempRoutineDetails + "(\n" +
                    "    owner varchar(128) not null, \n" +
                    "    procname varchar(128) not null, \n" +
                    "    specificname varchar(128) not null, \n" +
                    "    parmname varchar(128) not null, \n" +
                    "    typename varchar(128) not null, \n" +
                    "    xtdtypes_owner varchar(128), \n" +
                    "    xtdtypes_name varchar(128), \n" +
                    "    length int8 not null, \n" +
                    "    scale integer not null, \n" +
                    "    ordinal integer not null, \n" +
                    "    direction varchar(5) not null, \n" +
                    "    as_locator char(1) not null, \n" +
                    "    codepage smallint not null \n" +
                    ")" ;
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e) { throw e; }

            try
            {
                // RoutineList is inserted verbatim as the start of the WHERE clause. Only body
                // rows with datakey 'T' are read, ordered by procid and then seqno, so each
                // routine's chunks arrive together and in sequence, which the grouping loop below
                // relies on.
                sqlCmd.CommandText =
                   "select\n" +
                   "    b.procid,\n" +
                   "    trim(trailing ' ' from p.owner)  as owner,\n" +
                   "    p.procname,\n" +
                   "    nvl(p.specificname, p.procname)  as specificname,\n" +
                   "    b.seqno, \n" +
                   "    data as proctext \n" +
                   "from \n" +
                   "    sysprocedures p \n"  +
                   "    , sysprocbody b \n" +
                   "where \n" +
                   RoutineList +
                   "    and b.procid = p.procid\n" +
                   "    and (b.datakey = 'T') \n" +
                   "    and p.mode != lower(p.mode) \n" +
                   "order by \n" +
                   "    b.procid, b.seqno";
                dr = sqlCmd.ExecuteReader();

                // Starting at 0 is safe because the Count == 0 test, not the procid, opens the
                // first routine.
                int procid = 0;

                while (dr.Read())
                {
                    // A new procid starts the next routine; its chunks are appended to its own text.
                    if (routines.Count == 0 || dr.GetInt32(0) != procid)
                    {
                        // For each new routine, we need to create the insert and register the parameters
                        procid = dr.GetInt32(0);
                        // Slot 3 starts empty and accumulates the body text.
                        routines.Add(new string[] { dr.GetString(1), dr.GetString(2), dr.GetString(3), "" });
                    }
                    // Chunks are joined with no separator, so a word split across two chunks is
                    // whole again in the text.
                    routines[routines.Count - 1][3] += dr.GetString(5);
                }
                dr.Close();
            }
            catch (Exception e3) { throw e3; }
            finally { if (dr != null) dr.Close(); }

            // Inserts start only after every body row has been read and the reader is closed, so
            // no insert runs while the reader holds the connection.
            foreach (string[] routine in routines)
            {
                String owner = routine[0], name = routine[1], specificName = routine[2];
                String text = routine[3];

                // A fresh command is made for each routine, since owner, name and specific name
                // are written into the SQL as quoted literals rather than bound.
                sqlCmd = conn.CreateCommand();
                sqlCmd.CommandText =
                    "insert into " + tempRoutineDetails + " ( \n" +
                    "    owner, \n" +
                            "    procname, \n" +
                            "    specificname, \n" +
                            "    parmname, \n" +
                            "    typename, \n" +
                            "    xtdtypes_owner, \n" +
                            "    xtdtypes_name, \n" +
                            "    length, \n" +
                            "    scale, \n" +
                            "    ordinal, \n" +
                            "    direction, \n" +
                            "    as_locator, \n" +
                            "    codepage\n" +
                            ")" + 
                    "values ( \n" +
                    "    '" + QuoteLiteral(owner) + "', \n" +
                    "    '" + QuoteLiteral(name) + "', \n" +
                    "    '" + QuoteLiteral(specificName) + "', \n" +
                    "    ?, \n" +
                    "    ?, \n" +
                    "    null, \n" +
                    "    null, \n" +
                    "    ?, \n" +
                    "    ?, \n" +
                    "    ?, \n" +
                    "    ?, \n" +
                    "    ?, \n" +
                    "    0\n" +
                    ")";
                // The seven parameters must be added in the order of the ? markers: parmname,
                // typename, length, scale, ordinal, direction, as_locator.
                sqlParm1 = sqlCmd.CreateParameter();
                sqlParm1.DbType = DbType.AnsiString;
                sqlParm1.Direction = ParameterDirection.Input;
                sqlCmd.Parameters.Add(sqlParm1);
                sqlParm2 = sqlCmd.CreateParameter();
                sqlParm2.DbType = DbType.AnsiString;
                sqlParm2.Direction = ParameterDirection.Input;
                sqlCmd.Parameters.Add(sqlParm2);
                sqlParm3 = sqlCmd.CreateParameter();
                sqlParm3.DbType = DbType.Int32;
                sqlParm3.Direction = ParameterDirection.Input;
                sqlCmd.Parameters.Add(sqlParm3);
                sqlParm4 = sqlCmd.CreateParameter();
                sqlParm4.DbType = DbType.Int32;
                sqlParm4.Direction = ParameterDirection.Input;
                sqlCmd.Parameters.Add(sqlParm4);
                sqlParm5 = sqlCmd.CreateParameter();
                sqlParm5.DbType = DbType.Int32;
                sqlParm5.Direction = ParameterDirection.Input;
                sqlCmd.Parameters.Add(sqlParm5);
                sqlParm6 = sqlCmd.CreateParameter();
                sqlParm6.DbType = DbType.AnsiString;
                sqlParm6.Direction = ParameterDirection.Input;
                sqlCmd.Parameters.Add(sqlParm6);
                sqlParm7 = sqlCmd.CreateParameter();
                sqlParm7.DbType = DbType.AnsiString;
                sqlParm7.Direction = ParameterDirection.Input;
                sqlCmd.Parameters.Add(sqlParm7);

                //Get Parameter List
                Regex r = new Regex(SqlPatterns.RoutinePattern);
                // If the text does not match, every group has zero captures, both loops below run
                // zero times and the routine gets no rows.
                Match m = r.Match(text);

                GroupCollection g = m.Groups;

                string rtnSchema = g["DBOName"].Value;

                int count = 0;
                // The Parameter, ParameterName and ParameterType captures are read at the same
                // index, so each parameter is expected to contribute exactly one of each.
                while (count < g["Parameter"].Captures.Count)
                {
                    sqlParm1.Value = g["ParameterName"].Captures[count].Value;
                    String fullTypename = g["ParameterType"].Captures[count].Value;
                    sqlParm2.Value = fullTypename;
                    // For REFERENCES BYTE or REFERENCES TEXT only the last four characters are
                    // kept, so "REFERENCES TEXT" is stored as "TEXT".
                    if (Regex.Match(fullTypename, SqlPatterns.BinaryTextTypePattern).Captures.Count > 0)
                        sqlParm2.Value = fullTypename.Substring(fullTypename.Length - 4);

                    // as_locator is "Y" for BYTE, CLOB, BLOB and TEXT in any letter case, and "N"
                    // for all other types.
                    string typeString = sqlParm2.Value.ToString().ToLower();
                    if (typeString.Equals("byte"))
                    {
                        sqlParm7.Value = "Y";
                    }
                    else if (typeString.Equals("clob"))
                    {
                        sqlParm7.Value = "Y";
                    }
                    else if (typeString.Equals("blob"))
                    {
                        sqlParm7.Value = "Y";
                    }
                    else if (typeString.Equals("text"))
                    {
                        sqlParm7.Value = "Y";
                    }
                    else
                    {
                        sqlParm7.Value = "N";
                    }

                    // The parameter's own text is matched again by itself to reach its Precision,
                    // Scale and ParamDirection groups; for "x DECIMAL(12,2)" that yields length 12
                    // and scale 2.
                    GroupCollection parmGroups = Regex.Match(g["Parameter"].Captures[count].Value, SqlPatterns.ParameterPattern).Groups;
                    if (parmGroups["Precision"].Captures.Count > 0)
                    {
                        sqlParm3.Value = int.Parse(parmGroups["Precision"].Value);
                    }
                    else
                    {
                        sqlParm3.Value = 0;
                    }

                    if (parmGroups["Scale"].Captures.Count > 0)
                    {
                        sqlParm4.Value = int.Parse(parmGroups["Scale"].Value);
                    }
                    else
                    {
                        // When the parameter text has no scale, a scale written in a DATETIME or
                        // INTERVAL spelling of the type is tried before falling back to 0.
                        Match timeMatch = Regex.Match(fullTypename, SqlPatterns.DatetimeOrIntervalPattern);
                        if (timeMatch.Groups["Scale"].Value.Length > 0)
                            sqlParm4.Value = int.Parse(timeMatch.Groups["Scale"].Value);
                        else
                            sqlParm4.Value = 0;
                    }

                    // Ordinals are 1-based, in capture order.
                    sqlParm5.Value = count + 1;

                    // Direction is the matched OUT or INOUT text as written; a parameter without
                    // one is stored as "IN".
                    if (parmGroups["ParamDirection"].Captures.Count > 0)
                        sqlParm6.Value = parmGroups["ParamDirection"].Value;
                    else
                        sqlParm6.Value = "IN";

                    sqlCmd.ExecuteNonQuery();
                    count++;
                }

                //Get Return Column List
                count = 0;
                // Return columns are read the same way, with the ReturnColumn and ColumnType
                // captures taken at the same index.
                while (count < g["ReturnColumn"].Captures.Count)
                {
                    String fullTypename = g["ColumnType"].Captures[count].Value;
                    sqlParm2.Value = fullTypename;
                    if (Regex.Match(fullTypename, SqlPatterns.BinaryTextTypePattern).Captures.Count > 0)
                        sqlParm2.Value = fullTypename.Substring(fullTypename.Length - 4);

                    string typeString = sqlParm2.Value.ToString().ToLower();
                    if (typeString.Equals("byte"))
                    {
                        sqlParm7.Value = "Y";
                    }
                    else if (typeString.Equals("clob"))
                    {
                        sqlParm7.Value = "Y";
                    }
                    else if (typeString.Equals("blob"))
                    {
                        sqlParm7.Value = "Y";
                    }
                    else if (typeString.Equals("text"))
                    {
                        sqlParm7.Value = "Y";
                    }
                    else
                    {
                        sqlParm7.Value = "N";
                    }

                    // A return column takes its own alias; one without an alias is "<expression>".
                    Group alias = Regex.Match(g["ReturnColumn"].Captures[count].Value, SqlPatterns.ReturnColumnPattern).Groups["ColumnName"];
                    if (alias.Success)
                        sqlParm1.Value = alias.Value;
                    else
                        sqlParm1.Value = "<expression>";

                    // R marks a return-column row, setting it apart from the IN, OUT and INOUT
                    // parameter rows in the same table.
                    sqlParm6.Value = "R";

                    // This is the same match as for the alias, now read for the column's Precision
                    // and Scale.
                    GroupCollection lengthGroups = Regex.Match(g["ReturnColumn"].Captures[count].Value, SqlPatterns.ReturnColumnPattern).Groups;
                    if (lengthGroups["Precision"].Captures.Count > 0)
                    {
                        sqlParm3.Value = int.Parse(lengthGroups["Precision"].Value);
                    }
                    else
                    {
                        // Length falls back to a precision written in a DATETIME or INTERVAL
                        // spelling of the type, then to 0; the scale below follows the same
                        // pattern.
                        Match timeMatch = Regex.Match(fullTypename, SqlPatterns.DatetimeOrIntervalPattern);
                        if (timeMatch.Groups["Precision"].Value.Length > 0)
                            sqlParm3.Value = int.Parse(timeMatch.Groups["Precision"].Value);
                        else
                            sqlParm3.Value = 0;
                    }

                    if (lengthGroups["Scale"].Captures.Count > 0)
                    {
                        sqlParm4.Value = int.Parse(lengthGroups["Scale"].Value);
                    }
                    else
                    {
                        Match timeMatch = Regex.Match(fullTypename, SqlPatterns.DatetimeOrIntervalPattern);
                        if (timeMatch.Groups["Scale"].Value.Length > 0)
                            sqlParm4.Value = int.Parse(timeMatch.Groups["Scale"].Value);
                        else
                            sqlParm4.Value = 0;
                    }

                    // Return ordinals restart at 1 and are numbered separately from the
                    // parameters.
                    sqlParm5.Value = count + 1;
                    sqlCmd.ExecuteNonQuery();
                    count++;
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example,
        /// it's becomes it''s. A null input returns null, and concatenating null into the SQL gives
        /// an empty literal.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
        #endregion

        #region Ctor

        public RoutineIfx()
        {
        }

        #endregion
    }
}
