using System;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using IBM.Data.Informix;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Informix;

namespace Tests
{
	/// <summary>
	/// A new database built from example/stores.sql, and the provider's connection to it.
	/// </summary>
	internal sealed class Stores
	{
		internal readonly IfxVSProvider Provider = new IfxVSProvider();
		internal readonly IfxConnection Conn;
		internal readonly VSConnection VSConn;

		internal Stores()
		{
			Conn = new IfxConnection("Database=" + Path.Combine(AppContext.BaseDirectory, "stores_" + Guid.NewGuid().ToString("N") + ".db"));
			Conn.Open();
			foreach (string statement in Regex.Split(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stores.sql")), @";(?=(?:[^']*'[^']*')*[^']*$)"))
			{
				if (Regex.Replace(statement, @"--.*", "").Trim().Length > 0)
					Execute(statement);
			}
			Conn.Close();
			VSConn = Provider.CreateConnection(Conn);
		}

		internal DbCommand Command(string text)
		{
			DbCommand command = Conn.CreateCommand();
			command.CommandText = text;
			return command;
		}

		/// <summary>
		/// Runs a statement on the connection, opening it for that statement when it is closed.
		/// </summary>
		internal void Execute(string text)
		{
			bool closed = Conn.State == System.Data.ConnectionState.Closed;
			if (closed)
				Conn.Open();
			Command(text).ExecuteNonQuery();
			if (closed)
				Conn.Close();
		}
	}
}
