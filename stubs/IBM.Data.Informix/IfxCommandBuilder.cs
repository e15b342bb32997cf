// Stand-in for the Informix client: generates the insert, update and delete commands of an
// IfxDataAdapter from its select's key columns, and derives a routine's parameters from the
// catalog.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace IBM.Data.Informix
{
    public class IfxCommandBuilder : DbCommandBuilder
    {
        public IfxCommandBuilder(IfxDataAdapter adapter)
        {
            DataAdapter = adapter;
        }

        /// <summary>
        /// Replaces the parameters of a command that names a routine with one for each type in
        /// the routine's paramtypes, typed through IfxType.
        /// </summary>
        public static void DeriveParameters(IfxCommand command)
        {
            IfxConnection connection = (IfxConnection)command.Connection;
            SqliteCommand lookup = new SqliteCommand("select paramtypes from sysprocedures where procname = $procname", connection.Session);
            lookup.Parameters.AddWithValue("$procname", command.CommandText);
            object types = lookup.ExecuteScalar();
            if (types == null)
                throw new IfxException("[42000] Routine (" + command.CommandText + ") can not be resolved.");

            command.Parameters.Clear();
            foreach (string type in (types as string ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                IfxType ifxType;
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + (command.Parameters.Count + 1);
                parameter.DbType = Enum.TryParse(Regex.Match(type, @"\w+").Value, true, out ifxType) ? (DbType)ifxType : DbType.Object;
                command.Parameters.Add(parameter);
            }
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "@p" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return "?";
        }

        // The provider sets the generated commands on the adapter itself, so nothing is
        // regenerated while rows are updated.
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
        }
    }
}
