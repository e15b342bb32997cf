/*
 * Checks the Informix data-tools provider object. It covers the types and features the provider
 * registers when built, and how CreateConnection and TestConn treat good, missing and foreign
 * connections. It also covers type-name conversion, the data adapters that write table changes
 * back, and parameter derivation for a routine. Tests that need data build their own Stores; type
 * and argument checks use a bare IfxVSProvider.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using IBM.Data.Informix;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Informix;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests
{
	public class ProviderTests
	{
		[Fact]
		public void Provider_start_registers_every_type_and_the_three_features()
		{
			IfxVSProvider provider = new IfxVSProvider();

			// Every IfxType name is registered with the feature False and a Size equal to the
			// name's length: Integer, seven letters, has Size 7.
			foreach (string name in Enum.GetNames(typeof(IfxType)))
			{
				Assert.Equal(SupportEnum.False, provider.ListOfDataTypeFeatures[name]);
				Assert.Equal(name.Length, provider.ListOfDataTypeInfoInst[name].Size);
			}
			Assert.Equal(DbType.Int32, provider.ListOfDataTypeInfoInst["Integer"].DbType);
			// BYTE is not an IfxType name, yet it maps to DbType.Binary and to System.Byte[].
			Assert.Equal(DbType.Binary, provider.ListOfDatabaseTypeToDbTypeInst["BYTE"]);
			Assert.Equal("System.Byte[]", provider.ListOfDatabaseTypeToFWTypeInst["BYTE"]);
			// Exactly three features are True, SupportsIDataAdapter among them.
			Assert.Equal(3, provider.ListOfFeatures.Count(feature => feature.Value == SupportEnum.True));
			Assert.Equal(SupportEnum.True, provider.ListOfFeatures[ProviderFeature.SupportsIDataAdapter]);
			Assert.Equal("Informix", provider.GetValidateKey());
		}

		[Fact]
		public void CreateConnection_gives_ConnectionIfx_and_leaves_the_connection_as_found()
		{
			Stores stores = new Stores();

			Assert.IsType<ConnectionIfx>(stores.VSConn);
			Assert.Equal("IDS", stores.VSConn.ServerType);
			Assert.Same(stores.Conn, stores.VSConn.DbConnectionInst);
			// Wrapping the connection does not open it; below, one that is already open stays
			// open.
			Assert.Equal(ConnectionState.Closed, stores.Conn.State);

			stores.Conn.Open();
			stores.Provider.CreateConnection(stores.Conn);
			Assert.Equal(ConnectionState.Open, stores.Conn.State);
		}

		[Fact]
		public void CreateConnection_rejects_null_and_foreign_connections_and_the_two_argument_form_gives_null()
		{
			IfxVSProvider provider = new IfxVSProvider();

			// Null and a SqliteConnection give ArgumentException. An IfxConnection whose file
			// cannot be opened gives CreateConnectionException, while the two-argument form
			// returns null for that same connection.
			Assert.Throws<ArgumentException>(() => provider.CreateConnection(null));
			Assert.Throws<ArgumentException>(() => provider.CreateConnection(new SqliteConnection()));
			Assert.Throws<CreateConnectionException>(() => provider.CreateConnection(new IfxConnection("Database=/no/such/folder/stores.db")));
			Assert.Null(provider.CreateConnection(new IfxConnection("Database=/no/such/folder/stores.db"), null));
		}

		[Fact]
		public void TestConn_is_true_for_a_database_and_false_with_the_message_for_a_missing_folder()
		{
			Stores stores = new Stores();
			string error;

			// On success the error is null; for a folder that does not exist, the error carries
			// SQLite's own message.
			Assert.True(stores.Provider.TestConn(stores.Conn.ConnectionString, out error));
			Assert.Null(error);
			Assert.False(stores.Provider.TestConn("Database=/no/such/folder/stores.db", out error));
			Assert.Contains("unable to open database file", error);
		}

		[Fact]
		public void ConvertToDbType_maps_IfxType_names_and_rejects_empty_and_unknown_ones()
		{
			IfxVSProvider provider = new IfxVSProvider();

			// Names match IfxType with their case. Integer gives the IfxType value cast to DbType,
			// integer throws VSDataTypeException, and an empty name throws ArgumentException.
			Assert.Equal((DbType)IfxType.Integer, provider.ConvertToDbType("Integer"));
			Assert.Throws<ArgumentException>(() => provider.ConvertToDbType(""));
			Assert.Throws<VSDataTypeException>(() => provider.ConvertToDbType("integer"));
		}

		[Fact]
		public void CreateDASetAllCommands_updates_inserts_and_deletes_through_the_generated_commands()
		{
			Stores stores = new Stores();
			VSDataAdapter adapter = stores.Provider.CreateDASetAllCommands(new VSCommand(stores.Command("select * from customer")));
			DataTable dt = new DataTable();
			adapter.DbDataAdapterInst.Fill(dt);

			// One changed, one deleted and one added row make Update report 3.
			dt.Rows[0]["phone"] = "555-0100";
			dt.Rows[2].Delete();
			dt.Rows.Add(104, "Anthony", "Higgins", "Play Ball!", "415-368-1100");
			Assert.Equal(3, adapter.DbDataAdapterInst.Update(dt));

			DataTable readBack = new DataTable();
			stores.Provider.CreateDataAdapter(new VSCommand(stores.Command("select customer_num, phone from customer order by 1"))).DbDataAdapterInst.Fill(readBack);
			// The deleted third row is gone and 104 has been added; SQLite gives the numbers back
			// as long.
			Assert.Equal(new object[] { 101L, 102L, 104L }, readBack.Rows.Cast<DataRow>().Select(row => row[0]));
			Assert.Equal("555-0100", readBack.Rows[0][1]);
		}

		[Fact]
		public void CreateDASet_commands_each_set_their_own_command_and_reject_null()
		{
			Stores stores = new Stores();
			VSCommand select = new VSCommand(stores.Command("select * from orders"));

			DbDataAdapter insert = stores.Provider.CreateDASetInsertCommand(select).DbDataAdapterInst;
			DbDataAdapter update = stores.Provider.CreateDASetUpdateCommand(select).DbDataAdapterInst;
			DbDataAdapter delete = stores.Provider.CreateDASetDeleteCommand(select).DbDataAdapterInst;

			// Each adapter gets only the command it is named for, with the others left null. The
			// generated text names the table of the select.
			Assert.StartsWith("INSERT INTO orders", insert.InsertCommand.CommandText);
			Assert.Null(insert.UpdateCommand);
			Assert.StartsWith("UPDATE orders", update.UpdateCommand.CommandText);
			Assert.Null(update.DeleteCommand);
			Assert.StartsWith("DELETE FROM orders", delete.DeleteCommand.CommandText);
			Assert.Null(delete.InsertCommand);
			Assert.Throws<ArgumentException>(() => stores.Provider.CreateDASetAllCommands(null));
			Assert.Throws<ArgumentException>(() => stores.Provider.CreateDASetInsertCommand(null));
			Assert.Throws<ArgumentException>(() => stores.Provider.CreateDASetUpdateCommand(null));
			Assert.Throws<ArgumentException>(() => stores.Provider.CreateDASetDeleteCommand(null));
		}

		[Fact]
		public void DeriveParameters_fills_the_routine_parameters_and_leaves_other_commands_alone()
		{
			Stores stores = new Stores();
			VSCommand routine = new VSCommand(stores.Command("order_total"));
			routine.DbCommandInst.CommandType = CommandType.StoredProcedure;
			// Opened first because IfxCommandBuilder.DeriveParameters queries the session directly
			// and does not open it.
			stores.Conn.Open();

			stores.Provider.DeriveParameters(ref routine);

			// The paramtypes of order_total are typed through IfxType after each is cut to its
			// first word, so a type such as decimal(5,2) maps as decimal.
			Assert.Equal(new[] { DbType.Int32, DbType.Int16, DbType.Decimal }, routine.DbCommandInst.Parameters.Cast<DbParameter>().Select(parameter => parameter.DbType));

			SqliteCommand foreign = new SqliteCommand("order_total");
			foreign.Parameters.AddWithValue("@x", 1);
			VSCommand other = new VSCommand(foreign);
			stores.Provider.DeriveParameters(ref other);
			// A command that is not an IfxCommand keeps its one parameter; nothing is derived for
			// it.
			Assert.Single(foreign.Parameters);

			VSCommand none = null;
			// A null command reference throws ArgumentException.
			Assert.Throws<ArgumentException>(() => stores.Provider.DeriveParameters(ref none));
		}
	}
}
