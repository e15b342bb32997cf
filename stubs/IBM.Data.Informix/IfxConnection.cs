// Stand-in for the Informix client and server: a session on one database, kept in a SQLite file
// through Microsoft.Data.Sqlite. A database without a catalog gets one when it is opened, and the
// server's own functions are registered on the session.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace IBM.Data.Informix
{
    public class IfxConnection : DbConnection
    {
        // The catalog tables, in tabid order, with the columns that the server's callers read.
        private static readonly string[] CatalogTables =
        {
            "systables (tabname varchar(128), owner char(32), tabid integer, tabtype char(1))",
            "syscolumns (colname varchar(128), tabid integer, colno smallint, coltype smallint, collength smallint, extended_id integer default 0)",
            "sysindexes (idxname varchar(128), owner char(32), tabid integer, idxtype char(1), nunique integer, " +
                String.Join(", ", Enumerable.Range(1, 16).Select(i => "part" + i + " smallint default 0")) + ")",
            "sysconstraints (constrname varchar(128), owner char(32), tabid integer, constrtype char(1), idxname varchar(128))",
            "sysviews (tabid integer, seqno smallint, viewtext char(64))",
            "sysxtdtypes (extended_id integer, owner char(32), name varchar(128))",
            "sysprocedures (procname varchar(128), owner char(32), procid integer, mode char(1), numargs integer, isproc char(1), " +
                "specificname varchar(128), externalname varchar(255), paramstyle char(1), langid integer, paramtypes lvarchar)",
            "sysprocbody (procid integer, datakey char(1), seqno integer, data char(256))",
            "sysroutinelangs (langid integer, langname char(30))",
            "sysprocauth (grantor char(32), grantee char(32), procid integer, procauth char(1))",
            "sysroutines (procid integer)"
        };

        // Informix type codes: a name's position in this list is its code.
        private static readonly string[] TypeCodes =
            "char smallint integer float smallfloat decimal serial date money null datetime byte text varchar interval nchar nvarchar int8 serial8".Split(' ');

        private string connectionString;
        private string database;

        internal readonly SqliteConnection Session = new SqliteConnection();

        /// <summary>
        /// Set while the session has created the function plus(lvarchar, lvarchar).
        /// </summary>
        internal bool PlusExists;

        public IfxConnection(string connectionString)
        {
            ConnectionString = connectionString;
            Session.CreateFunction("decode", (object[] args) =>
            {
                for (int i = 1; i + 1 < args.Length; i += 2)
                {
                    if (Equals(args[0], args[i]))
                        return args[i + 1];
                }
                return args.Length % 2 == 0 ? args[args.Length - 1] : null;
            });
            // plus is the lvarchar concatenation: the running text is its first argument and each
            // row its second.
            Session.CreateAggregate("ifx_plus_sum", (string)null, (string text, string row) => text == null ? row : text + row);
            Session.CreateFunction("ifx_param_types", (long procid) => ParamTypes(procid));
            Session.CreateFunction("ifx_param_ids", (long procid) => TypeIds(ParamTypes(procid)));
            Session.CreateFunction("ifx_ret_types", (long procid) => RetTypes(procid));
            Session.CreateFunction("ifx_ret_ids", (long procid) => TypeIds(RetTypes(procid)));
        }

        public string ServerType
        {
            get { return "IDS"; }
        }

        public override string ServerVersion
        {
            get { return Session.ServerVersion; }
        }

        /// <summary>
        /// Database names the file; Server, Host, Service, Protocol, User ID and Password are
        /// accepted and not used.
        /// </summary>
        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = value;
                object name;
                database = builder.TryGetValue("Database", out name) ? name.ToString() : "";
                connectionString = value;
                Session.ConnectionString = new SqliteConnectionStringBuilder { DataSource = database, Pooling = false }.ToString();
            }
        }

        public override string Database
        {
            get { return database; }
        }

        public override string DataSource
        {
            get { return database; }
        }

        public override ConnectionState State
        {
            get { return Session.State; }
        }

        public override void Open()
        {
            try
            {
                Session.Open();
                Execute("pragma case_sensitive_like = on");
                if (Convert.ToInt32(new SqliteCommand("select count(*) from sqlite_master where name = 'systables'", Session).ExecuteScalar()) == 0)
                {
                    foreach (string table in CatalogTables)
                        Execute("create table " + table);
                    for (int i = 0; i < CatalogTables.Length; i++)
                        Execute("insert into systables values ('" + CatalogTables[i].Split(' ')[0] + "', 'informix', " + (i + 1) + ", 'T')");
                }
            }
            catch (SqliteException e)
            {
                Session.Close();
                throw Error(e);
            }
        }

        /// <summary>
        /// Ends the session, and with it its temp tables and its function plus.
        /// </summary>
        public override void Close()
        {
            Session.Close();
            PlusExists = false;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("ChangeDatabase");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("BeginTransaction");
        }

        protected override DbCommand CreateDbCommand()
        {
            return new IfxCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Session.Dispose();
            base.Dispose(disposing);
        }

        internal static IfxException Error(SqliteException e)
        {
            return new IfxException("[" + (e.Message.Contains("no such table") ? "42S02" : "HY000") + "] " + e.Message, e);
        }

        private void Execute(string sql)
        {
            new SqliteCommand(sql, Session).ExecuteNonQuery();
        }

        private string ParamTypes(long procid)
        {
            return Lookup("select paramtypes from sysprocedures where procid = $procid", procid);
        }

        private string RetTypes(long procid)
        {
            return Lookup("select group_concat(data, '' order by seqno) from sysprocbody where procid = $procid and datakey = 'R'", procid);
        }

        private string Lookup(string sql, long procid)
        {
            SqliteCommand command = new SqliteCommand(sql, Session);
            command.Parameters.AddWithValue("$procid", procid);
            return command.ExecuteScalar() as string ?? "";
        }

        /// <summary>
        /// The type codes of a list of types, for example "integer,char" gives "2,0". BOOLEAN and
        /// LVARCHAR have codes of their own; other opaque types, BLOB and CLOB among them, are 41.
        /// </summary>
        private static string TypeIds(string types)
        {
            if (types.Length == 0)
                return "";
            return String.Join(",", Regex.Split(types, @",(?![^(]*\))").Select(type =>
            {
                string name = Regex.Match(type, @"\w+").Value.ToLower();
                int code = Array.IndexOf(TypeCodes, name);
                return code >= 0 ? code : name == "lvarchar" ? 43 : name == "boolean" ? 45 : 41;
            }));
        }
    }
}
