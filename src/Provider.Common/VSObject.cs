/*
 * Base of the catalog readers. A subclass overrides the GetDbObject overloads to build a query on
 * the shared connection. The public table methods run that query through the provider's data
 * adapter, then pass the filled table to a hook the subclass may override. A query method that is
 * not overridden throws NotSupportedException. Filter is only stored here, for subclasses to read.
 */
using System;
using System.Data;
using System.Data.Common;

namespace IBM.Data.Tools.Provider.Common
{
	/// <summary>
	/// Base of the objects that list a kind of catalog object. GetDbObject and GetDbObjectDetails
	/// give the queries; GetVSDataTable and GetVSDataTableDetails run them.
	/// </summary>
	public abstract class VSObject
	{
		/// <summary>
		/// The table is passed by ref, so a hook may replace it outright, and GetDataTable returns
		/// whatever table the hook leaves behind.
		/// </summary>
		private delegate void Customize(ref DataTable dt);

		protected VSObject(VSConnection vsConnection)
		{
			Connection = vsConnection;
		}

		public VSConnection Connection { get; }

		public DbConnection DbConnection
		{
			get { return Connection.DbConnectionInst; }
		}

		public FilterInfo Filter { get; set; }

		public VSCommand GetSQLCommand(string text)
		{
			DbCommand command = DbConnection.CreateCommand();
			command.CommandText = text;
			return new VSCommand(command);
		}

		public void ExecuteCommand(string text)
		{
			GetSQLCommand(text).DbCommandInst.ExecuteNonQuery();
		}

		/// <summary>
		/// The parameterless overload is the one GetVSDataTable runs for a whole listing.
		/// </summary>
		public virtual VSCommand GetDbObject()
		{
			throw new NotSupportedException("GetDbObject");
		}

		public virtual VSCommand GetDbObject(string schemaName, string uniqueName)
		{
			throw new NotSupportedException("GetDbObject");
		}

		public virtual VSCommand GetDbObjectDetails()
		{
			throw new NotSupportedException("GetDbObjectDetails");
		}

		public virtual VSCommand GetDbObjectDetails(string schemaName, string uniqueName)
		{
			throw new NotSupportedException("GetDbObjectDetails");
		}

		protected virtual void customizeVSDataTable(ref DataTable dt)
		{
		}

		protected virtual void customizeVSDataTableDetails(ref DataTable dt)
		{
		}

		public DataTable GetVSDataTable()
		{
			return GetDataTable(GetDbObject, customizeVSDataTable);
		}

		public DataTable GetVSDataTableDetails(string schemaName, string uniqueName)
		{
			// The lambda defers building the query until GetDataTable has opened the connection.
			return GetDataTable(() => GetDbObjectDetails(schemaName, uniqueName), customizeVSDataTableDetails);
		}

		/// <summary>
		/// The query may run statements and build temp tables on the session, so the connection
		/// stays open until the table is filled, and is closed only when this opened it.
		/// </summary>
		private DataTable GetDataTable(Func<VSCommand> getCommand, Customize customize)
		{
			bool opened = false;
			// A connection the caller already opened is left open; only one opened here is closed
			// afterwards.
			if (DbConnection.State == ConnectionState.Closed)
			{
				DbConnection.Open();
				opened = true;
			}

			try
			{
				DataTable dt = new DataTable();
				// getCommand runs only here, after the open, so a query that needs the live
				// session can be built.
				Connection.Provider.CreateDataAdapter(getCommand()).DbDataAdapterInst.Fill(dt);
				customize(ref dt);
				return dt;
			}
			finally
			{
				// This runs in finally, so the connection is closed again even when building,
				// filling or customizing throws.
				if (opened)
					DbConnection.Close();
			}
		}
	}

	public abstract class VSFunc : VSObject
	{
		protected VSFunc(VSConnection vsConnection) : base(vsConnection) {}

		public virtual VSCommand GetSourceSQL(string owner, string uniqueName)
		{
			throw new NotSupportedException("GetSourceSQL");
		}

		public virtual VSCommand GetTableFunctionColumns(string schemaName, string uniqueName)
		{
			throw new NotSupportedException("GetTableFunctionColumns");
		}
	}

	public abstract class VSIndex : VSObject
	{
		protected VSIndex(VSConnection vsConnection) : base(vsConnection) {}
	}

	public abstract class VSView : VSObject
	{
		protected VSView(VSConnection vsConnection) : base(vsConnection) {}
	}
}
