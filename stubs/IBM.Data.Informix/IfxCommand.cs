// Stand-in for the Informix client: a statement on an IfxConnection. The Informix forms that the
// provider sends are rewritten into SQLite's before the statement runs; ? markers bind by
// position.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace IBM.Data.Informix
{
    public class IfxCommand : DbCommand
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        // Holds the parameters only: each run builds a SqliteCommand of its own.
        private readonly SqliteCommand parameterHolder = new SqliteCommand();
        private IfxConnection connection;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (IfxConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameterHolder.Parameters; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new IfxParameter();
        }

        public override int ExecuteNonQuery()
        {
            return Run(command => command.ExecuteNonQuery(), 0);
        }

        public override object ExecuteScalar()
        {
            return Run(command => command.ExecuteScalar(), null);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(command => command.ExecuteReader(behavior), null);
        }

        /// <summary>
        /// Runs the statement on the session. create function plus(...) and drop function
        /// plus(...) only mark the function on the session: SUM of text folds through it.
        /// </summary>
        private T Run<T>(Func<SqliteCommand, T> execute, T noResult)
        {
            string text = CommandText.Trim().TrimEnd(';');
            Match plus = Regex.Match(text, @"^(create|drop)\s+function\s+plus\s*\(", Options);
            if (plus.Success)
            {
                bool create = plus.Groups[1].Value.ToLower() == "create";
                if (create == connection.PlusExists)
                    throw new IfxException(create ? "[42000] Routine (plus) already exists in database." : "[42000] Routine (plus) can not be resolved.");
                connection.PlusExists = create;
                return noResult;
            }

            SqliteCommand command = new SqliteCommand(Translate(text, connection.PlusExists), connection.Session);
            for (int i = 0; i < Parameters.Count; i++)
                command.Parameters.AddWithValue("@p" + (i + 1), Parameters[i].Value ?? DBNull.Value);
            try
            {
                return execute(command);
            }
            catch (SqliteException e)
            {
                throw IfxConnection.Error(e);
            }
        }

        private static string Translate(string sql, bool plusExists)
        {
            sql = Regex.Replace(sql, @"\binformix\.", "", Options);
            // The server's TRIM gives a character type: the cast keeps that type on a temp table's
            // column, whatever its first value.
            sql = Regex.Replace(sql, @"\btrim\s*\(\s*trailing\s+' '\s+from\s+((?>[^()]+|\((?<open>)|\)(?<-open>))*)\)", "cast(rtrim($1) as text)", Options);
            sql = Regex.Replace(sql, @"\bnvl\s*\(", "ifnull(", Options);
            sql = Regex.Replace(sql, @"::lvarchar\b", "", Options);
            if (plusExists)
                sql = Regex.Replace(sql, @"\bsum\s*\(\s*((\w+)\.)?(\w+)\s*\)", "ifx_plus_sum($1$3 order by $1rowid)", Options);

            Match temp = Regex.Match(sql, @"\s+into\s+temp\s+(\w+)\s*$", Options);
            if (temp.Success)
                sql = "create temp table " + temp.Groups[1].Value + " as " + sql.Substring(0, temp.Index);

            sql = OuterJoins(sql);

            int marker = 0;
            return Regex.Replace(sql, @"'[^']*'|\?", m => m.Value == "?" ? "@p" + ++marker : m.Value);
        }

        /// <summary>
        /// Rewrites "from a x, outer b y, ... where ..." into LEFT JOINs: each WHERE condition that
        /// names the alias of an outer table joins that table's ON (the last such table where it
        /// names several), and the other conditions stay in the WHERE.
        /// </summary>
        private static string OuterJoins(string sql)
        {
            Match m = Regex.Match(sql, @"^(?<head>.*?\bfrom\s+)(?<from>[^()]*?\bouter\s.*?)\s+where\s+(?<where>.*?)(?<tail>\s+(group|order)\s+by\s.*)?$", Options);
            if (!m.Success)
                return sql;

            string[] tables = Regex.Split(m.Groups["from"].Value.Trim(), @"\s*,\s*");
            bool[] outer = tables.Select(table => Regex.IsMatch(table, @"^outer\s", Options)).ToArray();
            List<string>[] on = tables.Select(table => new List<string>()).ToArray();
            List<string> where = new List<string>();
            foreach (string condition in Regex.Split(m.Groups["where"].Value, @"\band\b(?![^(]*\))", Options))
            {
                int owner = -1;
                for (int i = 0; i < tables.Length; i++)
                {
                    if (outer[i] && Regex.IsMatch(condition, @"\b" + Regex.Match(tables[i], @"\w+$").Value + @"\.", Options))
                        owner = i;
                }
                (owner >= 0 ? on[owner] : where).Add(condition.Trim());
            }

            string from = String.Join(", ", tables.Where((table, i) => !outer[i]));
            for (int i = 0; i < tables.Length; i++)
            {
                if (outer[i])
                    from += " left join " + tables[i].Substring(5).Trim() + " on " + (on[i].Count > 0 ? String.Join(" and ", on[i]) : "1 = 1");
            }
            return m.Groups["head"].Value + from + (where.Count > 0 ? " where " + String.Join(" and ", where) : "") + m.Groups["tail"].Value;
        }
    }
}
