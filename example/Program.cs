// The start: does the part of the add-in and the IDE. It creates a new database, runs a script in
// it statement by statement, then makes the host's calls on the objects that the catalog lists
// and prints each result as a titled table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using IBM.Data.Informix;
using IBM.Data.Tools.IBMObjects;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Informix;
using Microsoft.VisualStudio.Data;

namespace Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			// With no argument, the script is stores.sql in the program's own folder.
			string script = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "stores.sql");
			// A new GUID in the file name means each run starts on an empty database of its own,
			// which is deleted at the end.
			string file = Path.Combine(Path.GetTempPath(), "stores_" + Guid.NewGuid().ToString("N") + ".db");
			string connStr = "Database=" + file + ";Server=ol_informix;User ID=informix";
			Console.WriteLine("Database " + file + ", script " + script);

			// This connection is shared by every later step; it is opened and closed around the
			// parts that need it.
			IfxConnection conn = new IfxConnection(connStr);
			conn.Open();
			// Splits at the semicolons that stand outside quotes.
			foreach (string statement in Regex.Split(File.ReadAllText(script), @";(?=(?:[^']*'[^']*')*[^']*$)"))
			{
				// Line comments are stripped only for this test. A piece that holds just comments
				// or whitespace, such as the empty text after the last semicolon, is not executed.
				if (Regex.Replace(statement, @"--.*", "").Trim().Length > 0)
					Execute(conn, statement);
			}
			// Trim removes the padding from owner, so the owner can serve later as a plain schema
			// name. In the Informix catalog, tabids from 100 up belong to user objects rather than
			// to the catalog itself.
			DataTable tables = Query(conn, "select trim(owner) as owner, tabname, tabtype from systables where tabid >= 100 order by tabid");
			// The connection is closed before the provider calls, so GetVSDataTable has to open it
			// and then closes it again.
			conn.Close();
			Print("Tables the catalog lists", tables);
			// The first row whose tabtype is 'T' is taken; if the script created no base table,
			// indexing into the empty array throws.
			DataRow table = tables.Select("tabtype = 'T'")[0];
			string owner = (string)table["owner"], tableName = (string)table["tabname"];

			// The add-in loads the provider.
			IfxVSProvider provider = new IfxVSProvider();
			DataTable types = new DataTable();
			types.Columns.Add("TYPE");
			types.Columns.Add("SUPPORT");
			types.Columns.Add("DBTYPE");
			types.Columns.Add("SIZE");
			// Each type in the info table is looked up in the feature table, so a type missing
			// there throws KeyNotFoundException.
			foreach (KeyValuePair<string, VSDataTypeInfo> type in provider.ListOfDataTypeInfoInst)
				types.Rows.Add(type.Key, provider.ListOfDataTypeFeatures[type.Key], type.Value.DbType, type.Value.Size);
			Print("Provider data types", types);
			Print("Provider", Pairs(
				"GetValidateKey()", provider.GetValidateKey(),
				"Features", String.Join(", ", provider.ListOfFeatures.Select(feature => feature.Key + "=" + feature.Value)),
				"BYTE", provider.ListOfDatabaseTypeToDbTypeInst["BYTE"] + ", " + provider.ListOfDatabaseTypeToFWTypeInst["BYTE"]));

			// Connection strings and type names
			string error, missingError;
			// The folder name is a fresh GUID, so the folder does not exist and TestConn is
			// expected to return false with an error text.
			string missing = "Database=" + Path.Combine(Path.GetTempPath(), "no_such_folder_" + Guid.NewGuid().ToString("N"), "stores.db");
			bool good = provider.TestConn(connStr, out error);
			bool bad = provider.TestConn(missing, out missingError);
			Print("TestConn", Pairs("this database", good + " " + error, "a missing folder", bad + " " + missingError));
			Print("ConvertToDbType", Pairs("Integer", provider.ConvertToDbType("Integer"), "Decimal", provider.ConvertToDbType("Decimal"), "LVarChar", provider.ConvertToDbType("LVarChar")));

			// The connection
			VSConnection vsConn = provider.CreateConnection(conn);
			// State afterwards shows whether CreateConnection left the closed connection closed or
			// opened it.
			Print("CreateConnection", Pairs("VSConnection", vsConn.GetType().Name, "ServerType", vsConn.ServerType,
				"ServerVersion", vsConn.ServerVersion, "State afterwards", conn.State));

			// Functions
			FunctionIfx functions = (FunctionIfx)vsConn.CreateVSFunc();
			DataTable functionList = functions.GetVSDataTable();
			// ToTable(false, ...) keeps only the named columns, in the order given, and keeps
			// duplicate rows; a name the listing lacks throws.
			Print("Functions", functionList.DefaultView.ToTable(false, "FUNCSCHEMA", "FUNCNAME", "SPECIFICNAME", "LANGUAGE", "PARM_COUNT", "RESULT_COLS", "REMARKS"));
			foreach (DataRow function in functionList.Rows)
			{
				// Details are keyed by schema and SPECIFICNAME rather than FUNCNAME, so each row
				// of the listing is looked up on its own.
				DataTable details = functions.GetVSDataTableDetails((string)function["FUNCSCHEMA"], (string)function["SPECIFICNAME"]);
				Print("Function details of " + function["FUNCSCHEMA"] + "." + function["SPECIFICNAME"],
					details.DefaultView.ToTable(false, "FUNCNAME", "PARMNAME", "TYPENAME", "ROWTYPE", "LENGTH", "SCALE", "AS_LOCATOR"));
			}
			// The first function listed feeds the later calls, so the script must create at least
			// one function.
			DataRow first = functionList.Rows[0];
			string schema = (string)first["FUNCSCHEMA"], functionName = (string)first["FUNCNAME"];
			// The connection is held open while both commands are built and filled, and closed
			// right after.
			conn.Open();
			DataTable columns = Fill(provider, functions.GetTableFunctionColumns(schema, functionName));
			// The title lists the result's column names, because that set comes from the function
			// rather than from this code.
			Print("GetTableFunctionColumns: " + String.Join(", ", columns.Columns.Cast<DataColumn>().Select(column => column.ColumnName)), columns);
			Print("GetSourceSQL", Fill(provider, functions.GetSourceSQL(schema, functionName)));
			conn.Close();

			// Indexes
			IndexIfx indexes = (IndexIfx)vsConn.CreateVSIndex();
			Print("Index columns", indexes.GetVSDataTable().DefaultView.ToTable(false, "INDSCHEMA", "INDNAME", "TABNAME", "UNIQUERULE", "INDEXTYPE", "USER_DEFINED", "COLNAME", "COLSEQ"));
			// The filter stays on the object, so every later GetVSDataTable call on indexes is
			// narrowed to names LIKE the table name.
			indexes.Filter = new FilterInfo { NamePattern = tableName };
			Print("Index columns of " + tableName + " by FilterInfo", indexes.GetVSDataTable().DefaultView.ToTable(false, "INDNAME", "TABNAME", "COLNAME"));
			foreach (DataRow row in tables.Select("tabtype = 'T'"))
			{
				// GetDbObject only builds the command; the Fill helper runs it through the
				// provider's adapter.
				Print("Indexes of " + row["tabname"] + " by GetDbObject", Fill(provider, indexes.GetDbObject((string)row["owner"], (string)row["tabname"])));
				Print("Index details of " + row["tabname"], indexes.GetVSDataTableDetails((string)row["owner"], (string)row["tabname"]).DefaultView.ToTable(false, "INDNAME", "COLNAME", "COLSEQ", "TYPENAME"));
			}

			// Views
			ViewIfx views = (ViewIfx)vsConn.CreateVSView();
			DataTable viewList = views.GetVSDataTable();
			Print("Views", viewList);
			foreach (DataRow view in viewList.Rows)
			{
				// The filter is replaced for each view, so each listing is narrowed to that view's
				// name.
				views.Filter = new FilterInfo { NamePattern = (string)view["TABNAME"] };
				Print("Views by FilterInfo " + view["TABNAME"], views.GetVSDataTable().DefaultView.ToTable(false, "TABSCHEMA", "TABNAME"));
				Print("View details of " + view["TABNAME"], views.GetVSDataTableDetails((string)view["TABSCHEMA"], (string)view["TABNAME"])
					.DefaultView.ToTable(false, "COLNAME", "COLNO", "TYPENAME", "LENGTH", "SCALE", "NULLS", "KEYSEQ", "IDENTITY"));
				// If running the view's query throws IfxException, the message is printed as a row
				// and the loop goes on. On success the filled table is discarded.
				try
				{
					Fill(provider, views.GetDbObject((string)view["TABSCHEMA"], (string)view["TABNAME"]));
				}
				catch (IfxException e)
				{
					Print("View GetDbObject on SYSCAT.TABLES", Pairs("fails", e.Message));
				}
			}
			// The details of the first base table are read through the view object.
			Print("Table details of " + tableName, views.GetVSDataTableDetails(owner, tableName)
				.DefaultView.ToTable(false, "COLNAME", "TYPENAME", "LENGTH", "SCALE", "NULLS", "KEYSEQ"));

			// Data adapters
			VSDataAdapter adapter = provider.CreateDASetAllCommands(new VSCommand(Command(conn, "select * from " + tableName)));
			DbDataAdapter dataAdapter = adapter.DbDataAdapterInst;
			// If the provider left one of the three commands unset, this throws
			// NullReferenceException.
			Print("CreateDASetAllCommands", Pairs("InsertCommand", dataAdapter.InsertCommand.CommandText,
				"UpdateCommand", dataAdapter.UpdateCommand.CommandText, "DeleteCommand", dataAdapter.DeleteCommand.CommandText));
			DataTable data = new DataTable();
			// DbDataAdapter.Fill opens the closed connection itself and closes it again
			// afterwards.
			dataAdapter.Fill(data);
			Print("Rows of " + tableName, data);
			// The last string column is edited; a table with no string column makes Last throw.
			DataColumn changed = data.Columns.Cast<DataColumn>().Last(column => column.DataType == typeof(string));
			data.Rows[0][changed] = "changed";
			// Only the edited first row is Modified, so Update runs the UpdateCommand once and
			// returns 1 when it succeeds.
			int updated = dataAdapter.Update(data);
			Print(updated + " row updated, read back", Query(conn, "select * from " + tableName));

			// Routine parameters
			VSCommand routine = new VSCommand(Command(conn, functionName));
			routine.DbCommandInst.CommandType = CommandType.StoredProcedure;
			// The connection is open only for the DeriveParameters call.
			conn.Open();
			provider.DeriveParameters(ref routine);
			conn.Close();
			DataTable parameters = new DataTable();
			parameters.Columns.Add("PARAMETER");
			parameters.Columns.Add("DBTYPE");
			foreach (DbParameter parameter in routine.DbCommandInst.Parameters)
				parameters.Rows.Add(parameter.ParameterName, parameter.DbType);
			Print("DeriveParameters of " + functionName, parameters);

			// The IDE creates the converter with its DataConnection.
			IfxObjectIdentifierConverter converter = new IfxObjectIdentifierConverter(new DataConnection());
			// For owner "informix" and table "orders" this gives "informix"."orders", and the
			// parts that ConvertToIdentifier returns are joined with " | ".
			string quoted = "\"" + owner + "\".\"" + tableName + "\"";
			Print("Identifiers", Pairs(
				"Procedure, 3 parts, display", converter.ConvertToString("Procedure", new object[] { schema, functionName, functionName }, DataObjectIdentifierFormat.ForDisplay),
				"Procedure, 3 parts", converter.ConvertToString("Procedure", new object[] { schema, functionName, functionName }, DataObjectIdentifierFormat.None),
				"Procedure, 2 parts", converter.ConvertToString("Procedure", new object[] { functionName, functionName }, DataObjectIdentifierFormat.None),
				"Table, 1 part, with quotes", converter.ConvertToString("Table", new object[] { tableName }, DataObjectIdentifierFormat.WithQuotes),
				"Table, 2 parts, display", converter.ConvertToString("Table", new object[] { owner, tableName }, DataObjectIdentifierFormat.ForDisplay | DataObjectIdentifierFormat.WithQuotes),
				"Table, 2 parts", converter.ConvertToString("Table", new object[] { owner, tableName }, DataObjectIdentifierFormat.None),
				"ConvertToIdentifier " + quoted, String.Join(" | ", converter.ConvertToIdentifier("Table", quoted))));

			// Connection settings
			DataConnIfx dataConn = (DataConnIfx)vsConn.CreateDataConn();
			// Both values are set before serializing, so the read-back fields show which of them
			// the XML carried.
			dataConn.Timeout = 30;
			dataConn.CurrentSchema = owner;
			XmlSerializer serializer = new XmlSerializer(typeof(DataConnIfx));
			StringWriter xml = new StringWriter();
			serializer.Serialize(xml, dataConn);
			// The same serializer reads back the XML it wrote, in memory.
			DataConnIfx readBack = (DataConnIfx)serializer.Deserialize(new StringReader(xml.ToString()));
			// A null schema is printed as "(null)", so it does not show up as an empty cell.
			string readSchema = readBack.CurrentSchema ?? "(null)";
			// CurrentSchema is not saved, so it is set again after the reload.
			readBack.CurrentSchema = owner;
			ModelConnection model = new ModelConnection();
			// The model is passed by ref, and its fields are filled from readBack.
			readBack.InitializeModelConnection(ref model);
			Print("DataConnIfx", Pairs("XML", xml.ToString(), "read back Timeout", readBack.Timeout, "read back CurrentSchema", readSchema,
				"model ConnectionString", model.ConnectionString, "model DbPlatform", model.DbPlatformName + " " + model.DbPlatformVersion,
				"model Timeout", model.Timeout, "model CurrentSchema", model.CurrentSchema ?? "(null)"));

			// The connection is disposed before the database file is deleted.
			conn.Dispose();
			File.Delete(file);
		}

		/// <summary>
		/// The command is bound to the given connection and keeps the default CommandType of Text.
		/// </summary>
		private static DbCommand Command(DbConnection conn, string text)
		{
			DbCommand command = conn.CreateCommand();
			command.CommandText = text;
			return command;
		}

		private static void Execute(DbConnection conn, string text)
		{
			Command(conn, text).ExecuteNonQuery();
		}

		/// <summary>
		/// The cast requires an Informix connection, and IfxDataAdapter.Fill opens and closes a
		/// closed connection itself.
		/// </summary>
		private static DataTable Query(DbConnection conn, string text)
		{
			DataTable dt = new DataTable();
			new IfxDataAdapter((IfxCommand)Command(conn, text)).Fill(dt);
			return dt;
		}

		/// <summary>
		/// Unlike Query, the adapter comes from the provider, the same path that VSObject uses.
		/// </summary>
		private static DataTable Fill(VSProvider provider, VSCommand command)
		{
			DataTable dt = new DataTable();
			provider.CreateDataAdapter(command).DbDataAdapterInst.Fill(dt);
			return dt;
		}

		/// <summary>
		/// The arguments alternate name, value, name, value: Pairs("a", 1, "b", 2) gives two rows,
		/// and an odd count throws IndexOutOfRangeException at the last name.
		/// </summary>
		private static DataTable Pairs(params object[] namesAndValues)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("NAME");
			dt.Columns.Add("VALUE");
			for (int i = 0; i < namesAndValues.Length; i += 2)
				dt.Rows.Add(namesAndValues[i], namesAndValues[i + 1]);
			return dt;
		}

		private static void Print(string title, DataTable dt)
		{
			// Carriage returns are dropped and newlines become spaces, so every cell stays on one
			// output line.
			Func<object, string> text = value => Convert.ToString(value).Replace("\r", "").Replace("\n", " ");
			DataColumn[] columns = dt.Columns.Cast<DataColumn>().ToArray();
			// Each width is the longest of the cell texts and the header: a NAME column holding
			// "x" and "longer" gets width 6.
			int[] widths = columns.Select(column => dt.Rows.Cast<DataRow>().Select(row => text(row[column]).Length).Append(column.ColumnName.Length).Max()).ToArray();
			Console.WriteLine();
			Console.WriteLine("== " + title + " (" + dt.Rows.Count + " rows)");
			Console.WriteLine(String.Join(" | ", columns.Select((column, i) => column.ColumnName.PadRight(widths[i]))));
			foreach (DataRow row in dt.Rows)
				Console.WriteLine(String.Join(" | ", columns.Select((column, i) => text(row[column]).PadRight(widths[i]))));
		}
	}
}
