/*
 * Checks the function, index and view lists and details that the Informix data-tools provider
 * reads from the sample database set up by Stores. xUnit builds a new CatalogTests for each test,
 * so each test gets its own Stores instance. Several tests first change catalog rows through
 * Stores.Execute to reach a case. Calls that give a VSCommand are run through Fill, while
 * GetVSDataTable and GetVSDataTableDetails give their DataTable directly.
 */
using System;
using System.Data;
using System.Linq;
using IBM.Data.Informix;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Informix;
using Xunit;

namespace Tests
{
	public class CatalogTests
	{
		/// <summary>
		/// xUnit creates a new instance of this class for each test, so this field is a fresh
		/// Stores for every test.
		/// </summary>
		private readonly Stores stores = new Stores();

		/// <summary>
		/// Runs the command through a data adapter the provider builds for it and returns all its
		/// rows in a new table.
		/// </summary>
		private DataTable Fill(VSCommand command)
		{
			DataTable dt = new DataTable();
			stores.Provider.CreateDataAdapter(command).DbDataAdapterInst.Fill(dt);
			return dt;
		}

		/// <summary>
		/// Single throws when no row or more than one row matches, so a missing or duplicated name
		/// fails the test. Trimming lets a value stored with trailing blanks match.
		/// </summary>
		private static DataRow Row(DataTable dt, string column, string value)
		{
			return dt.Rows.Cast<DataRow>().Single(row => row[column].ToString().Trim() == value);
		}

		[Fact]
		public void Functions_list_each_function_with_its_language_remarks_and_counts()
		{
			// The comma inside decimal(12,2) must not split a type: the list holds two return
			// types, and RESULT_COLS below expects 2 for order_total.
			stores.Execute("update sysprocbody set data = 'decimal(12,2),char(10)' where procid = 1 and datakey = 'R'");

			DataTable dt = stores.VSConn.CreateVSFunc().GetVSDataTable();

			// Only order_total and ship_info are listed, in that order, though the unfiltered
			// details further down also reach add_customer.
			Assert.Equal(new[] { "order_total", "ship_info" }, dt.Rows.Cast<DataRow>().Select(row => (string)row["FUNCNAME"]));
			DataRow total = dt.Rows[0];
			Assert.Equal("informix", total["FUNCSCHEMA"]);
			Assert.Equal("SPL", total["LANGUAGE"]);
			Assert.Equal("Ship charge of an order, at a rate", total["REMARKS"]);
			// PARM_COUNT counts all three parameters of order_total, its OUT and INOUT ones
			// included, as the details test shows.
			Assert.Equal(3L, Convert.ToInt64(total["PARM_COUNT"]));
			Assert.Equal(2L, Convert.ToInt64(total["RESULT_COLS"]));
			// The second function's specific name, ship_info_v1, differs from its name, so the
			// list carries both.
			Assert.Equal("ship_info_v1", dt.Rows[1]["SPECIFICNAME"]);
			Assert.Equal(2L, Convert.ToInt64(dt.Rows[1]["RESULT_COLS"]));
		}

		[Fact]
		public void Functions_list_keeps_text_columns_when_the_first_function_has_no_remark_or_language()
		{
			// Removes the remark of the first listed function and gives it a langid with no
			// language, while the second function gets a remark. A null in the first row must not
			// cost the later rows their text in REMARKS and LANGUAGE.
			stores.Execute("delete from sysprocbody where procid = 1 and datakey = 'D'");
			stores.Execute("insert into sysprocbody values (2, 'D', 1, 'Fee owed by a member')");
			stores.Execute("update sysprocedures set langid = 9 where procid = 1");

			DataTable dt = stores.VSConn.CreateVSFunc().GetVSDataTable();

			Assert.Equal(new object[] { DBNull.Value, "Fee owed by a member" }, dt.Rows.Cast<DataRow>().Select(row => row["REMARKS"]));
			Assert.Equal(new object[] { DBNull.Value, "SPL" }, dt.Rows.Cast<DataRow>().Select(row => row["LANGUAGE"]));
		}

		[Fact]
		public void GetVSDataTable_closes_only_a_connection_it_opened()
		{
			VSFunc functions = stores.VSConn.CreateVSFunc();

			// A connection that GetVSDataTable opened itself is closed again; one the caller
			// opened is left open.
			functions.GetVSDataTable();
			Assert.Equal(ConnectionState.Closed, stores.Conn.State);

			stores.Conn.Open();
			functions.GetVSDataTable();
			Assert.Equal(ConnectionState.Open, stores.Conn.State);
		}

		[Fact]
		public void Function_details_give_directions_precision_scale_and_aliased_return_columns()
		{
			DataTable dt = stores.VSConn.CreateVSFunc().GetVSDataTableDetails("informix", "order_total");

			// Parameters come first, in declaration order, then the two return columns marked R.
			Assert.Equal(new[] { "IN", "OUT", "INOUT", "R", "R" }, dt.Rows.Cast<DataRow>().Select(row => row["ROWTYPE"].ToString().Trim()));
			DataRow rate = Row(dt, "PARMNAME", "p_rate");
			Assert.Equal("decimal", rate["TYPENAME"]);
			// For decimal the precision goes to LENGTH and the scale to SCALE: p_rate gives 5 and
			// 2.
			Assert.Equal(5L, rate["LENGTH"]);
			Assert.Equal(2L, rate["SCALE"]);
			// Return columns take their names from the aliases in the routine text; one without an
			// alias is named <expression>, as the later tests show.
			DataRow total = Row(dt, "PARMNAME", "total");
			Assert.Equal(12L, total["LENGTH"]);
			Assert.Equal(2L, total["SCALE"]);
			Assert.Equal(10L, Row(dt, "PARMNAME", "status")["LENGTH"]);
			// AS_LOCATOR is N here because no type of order_total is byte; the next test shows Y
			// for a byte parameter.
			Assert.All(dt.Rows.Cast<DataRow>(), row => Assert.Equal("N", row["AS_LOCATOR"]));
		}

		[Fact]
		public void Function_details_give_datetime_fraction_byte_locators_and_unnamed_return_columns()
		{
			DataTable dt = stores.VSConn.CreateVSFunc().GetVSDataTableDetails("informix", "ship_info_v1");

			DataRow when = Row(dt, "PARMNAME", "p_when");
			// A datetime ending in fraction(3) keeps its whole qualifier as TYPENAME and gives the
			// fraction digits, 3, as SCALE.
			Assert.Equal("datetime year to fraction(3)", when["TYPENAME"]);
			Assert.Equal(3L, when["SCALE"]);
			DataRow label = Row(dt, "PARMNAME", "p_label");
			Assert.Equal("byte", label["TYPENAME"]);
			Assert.Equal("Y", label["AS_LOCATOR"]);
			DataRow[] returns = dt.Select("ROWTYPE = 'R'");
			Assert.Equal(new[] { "<expression>", "<expression>" }, returns.Select(row => row["PARMNAME"]));
			Assert.Equal(5L, returns[1]["SCALE"]);
		}

		[Fact]
		public void Function_details_give_each_routine_that_shares_the_name()
		{
			// Adds a second routine named order_total, procid 4, whose text declares one datetime
			// parameter and two return columns, only the second of them aliased.
			stores.Execute("insert into sysprocedures values ('order_total', 'informix', 4, 'O', 1, 'f', null, null, 'I', 2, 'datetime')");
			stores.Execute("insert into sysprocbody values (4, 'T', 1, 'create function informix.order_total(p_when datetime hour to second) returning integer, char(5) as code;')");

			DataTable dt = stores.VSConn.CreateVSFunc().GetVSDataTableDetails("informix", "order_total");

			// Five rows for procid 1 (three parameters, two return columns) plus three for procid
			// 4 (one parameter, two return columns) make 8.
			Assert.Equal(8, dt.Rows.Count);
			Assert.Equal("datetime hour to second", Row(dt, "PARMNAME", "p_when")["TYPENAME"]);
			Assert.Equal(new[] { "total", "status", "<expression>", "code" }, dt.Select("ROWTYPE = 'R'").Select(row => row["PARMNAME"]));
		}

		[Fact]
		public void Function_details_without_a_filter_give_every_routine()
		{
			stores.Conn.Open();

			DataTable dt = Fill(stores.VSConn.CreateVSFunc().GetDbObjectDetails());

			// SPECIFICNAME repeats on each row of a routine, so Distinct leaves one name per
			// routine.
			Assert.Equal(new[] { "add_customer", "order_total", "ship_info_v1" }, dt.Rows.Cast<DataRow>().Select(row => (string)row["SPECIFICNAME"]).Distinct().OrderBy(name => name));
		}

		[Fact]
		public void Table_function_columns_and_source_give_a_layout_without_rows()
		{
			VSFunc functions = stores.VSConn.CreateVSFunc();
			stores.Conn.Open();

			DataTable columns = Fill(functions.GetTableFunctionColumns("informix", "order_total"));
			DataTable source = Fill(functions.GetSourceSQL("informix", "order_total"));

			// Both commands give no rows but still carry their column layout: PARMNAME among the
			// columns of one, a single column in the other.
			Assert.Empty(columns.Rows);
			Assert.Contains("PARMNAME", columns.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
			Assert.Empty(source.Rows);
			Assert.Single(source.Columns);
		}

		[Fact]
		public void Function_and_index_lookups_reject_an_empty_schema_or_name()
		{
			VSFunc functions = stores.VSConn.CreateVSFunc();
			VSIndex indexes = stores.VSConn.CreateVSIndex();
			VSView views = stores.VSConn.CreateVSView();

			// Null and an empty string are both rejected, for the schema and for the name alike.
			Assert.Throws<ArgumentException>(() => functions.GetDbObjectDetails("", "order_total"));
			Assert.Throws<ArgumentException>(() => functions.GetTableFunctionColumns("informix", null));
			Assert.Throws<ArgumentException>(() => indexes.GetDbObject("informix", ""));
			Assert.Throws<ArgumentException>(() => indexes.GetDbObjectDetails(null, "customer"));
			Assert.Throws<ArgumentException>(() => views.GetDbObjectDetails("informix", ""));
		}

		[Fact]
		public void Indexes_list_index_columns_narrowed_by_a_filter()
		{
			VSIndex indexes = stores.VSConn.CreateVSIndex();

			// With no filter there are five index columns: three for customer and two for orders,
			// as the later tests show.
			Assert.Equal(5, indexes.GetVSDataTable().Rows.Count);
			indexes.Filter = new FilterInfo { SchemaPattern = "nobody" };
			Assert.Empty(indexes.GetVSDataTable().Rows);
			// Patterns match as in SQL LIKE. Here inf% and cust% keep only customer's index
			// columns: customer_num from 100_1, and lname and fname from ix_cust_name.
			indexes.Filter = new FilterInfo { SchemaPattern = "inf%", NamePattern = "cust%" };
			DataTable dt = indexes.GetVSDataTable();
			Assert.Equal(new[] { "customer_num", "fname", "lname" }, dt.Rows.Cast<DataRow>().Select(row => (string)row["COLNAME"]).OrderBy(name => name));
			// USER_DEFINED is 0 for customer_num, whose index is 100_1, the one behind the P
			// constraint.
			Assert.Equal(0L, Row(dt, "COLNAME", "customer_num")["USER_DEFINED"]);
		}

		[Fact]
		public void Index_GetDbObject_gives_key_column_names_and_the_constraint_type()
		{
			DataTable dt = Fill(stores.VSConn.CreateVSIndex().GetDbObject("informix", "customer"));

			// COLNAMES joins an index's column names with a space in key order, lname before
			// fname. UNIQUERULE is null for a plain index and P for the index behind the
			// primary-key constraint.
			Assert.Equal("lname fname", Row(dt, "INDNAME", "ix_cust_name")["COLNAMES"]);
			Assert.Equal(DBNull.Value, Row(dt, "INDNAME", "ix_cust_name")["UNIQUERULE"]);
			Assert.Equal("P", Row(dt, "INDNAME", "100_1")["UNIQUERULE"]);
			Assert.Equal("customer_num", Row(dt, "INDNAME", "100_1")["COLNAMES"]);
		}

		[Fact]
		public void Index_details_give_the_index_columns_of_one_table()
		{
			DataTable dt = stores.VSConn.CreateVSIndex().GetVSDataTableDetails("informix", "orders");

			Assert.Equal(new[] { "customer_num", "order_num" }, dt.Rows.Cast<DataRow>().Select(row => (string)row["COLNAME"]).OrderBy(name => name));
		}

		[Fact]
		public void Views_list_each_view_with_its_pieces_joined_in_seqno_order()
		{
			// Adds view 103 with its text in three pieces inserted out of seqno order. The
			// trailing blanks inside the pieces give the spaces in the joined text.
			stores.Execute("insert into systables values ('bigview', 'informix', 103, 'V')");
			stores.Execute("insert into sysviews values (103, 2, 'third'), (103, 0, 'first '), (103, 1, 'second ')");

			DataTable dt = stores.VSConn.CreateVSView().GetVSDataTable();

			// Pieces join in seqno order 0, 1, 2, with nothing put between them.
			Assert.Equal("first second third", Row(dt, "TABNAME", "bigview")["TEXT"]);
			Assert.Equal("create view \"informix\".custview (firstname,lastname,company) as select x0.fname ,x0.lname ,x0.company from \"informix\".customer x0 where (x0.customer_num > 101 )",
				Row(dt, "TABNAME", "custview")["TEXT"]);
			Assert.Equal("informix", Row(dt, "TABNAME", "custview")["TABSCHEMA"]);
		}

		[Fact]
		public void Views_are_narrowed_by_a_filter_with_quotes_escaped()
		{
			VSView views = stores.VSConn.CreateVSView();

			views.Filter = new FilterInfo { NamePattern = "cust%" };
			Assert.Single(views.GetVSDataTable().Rows);
			// A name holding a single quote matches nothing and raises no SQL error, so the quote
			// reaches the query escaped.
			views.Filter = new FilterInfo { NamePattern = "o'view" };
			Assert.Empty(views.GetVSDataTable().Rows);
		}

		[Fact]
		public void View_details_give_types_lengths_nulls_and_key_columns()
		{
			VSView views = stores.VSConn.CreateVSView();
			// Column area of table 102 gets coltype 41 and extended_id 2, so its type name is
			// looked up in sysxtdtypes.
			stores.Execute("insert into sysxtdtypes values (1, 'informix', 'point'), (2, 'informix', 'circle')");
			stores.Execute("insert into syscolumns values ('area', 102, 4, 41, 8, 2)");

			DataTable view = views.GetVSDataTableDetails("informix", "custview");
			Assert.Equal(new[] { "firstname", "lastname", "company", "area" }, view.Rows.Cast<DataRow>().Select(row => row["COLNAME"]));
			// The extended type found by extended_id 2 is given in upper case: circle becomes
			// CIRCLE.
			Assert.Equal("CIRCLE", view.Rows[3]["TYPENAME"]);
			Assert.Equal("CHAR", view.Rows[0]["TYPENAME"]);
			Assert.Equal(15L, view.Rows[0]["LENGTH"]);
			// IDENTITY comes back as an empty string, not null.
			Assert.Equal("", view.Rows[0]["IDENTITY"]);

			DataTable orders = views.GetVSDataTableDetails("informix", "orders");
			DataRow key = Row(orders, "COLNAME", "order_num");
			Assert.Equal("INTEGER", key["TYPENAME"]);
			Assert.Equal("N", key["NULLS"]);
			// KEYSEQ is text: 1 for the key column order_num, and -1 for a column outside the key.
			Assert.Equal("1", key["KEYSEQ"]);
			DataRow charge = Row(orders, "COLNAME", "ship_charge");
			Assert.Equal("DECIMAL", charge["TYPENAME"]);
			// For DECIMAL, LENGTH holds the precision, 6, and SCALE the scale, 2.
			Assert.Equal(6L, Convert.ToInt64(charge["LENGTH"]));
			Assert.Equal(2L, Convert.ToInt64(charge["SCALE"]));
			Assert.Equal("Y", charge["NULLS"]);
			Assert.Equal("-1", charge["KEYSEQ"]);
		}

		[Fact]
		public void View_GetDbObject_builds_its_query_on_a_catalog_this_server_lacks()
		{
			VSCommand command = stores.VSConn.CreateVSView().GetDbObject("informix", "custview");

			// The query names SYSCAT.TABLES, which this database lacks. SQLite's no such table
			// message is turned by IfxConnection.Error into an IfxException carrying 42S02.
			Assert.Contains("FROM SYSCAT.TABLES", command.DbCommandInst.CommandText);
			IfxException e = Assert.Throws<IfxException>(() => Fill(command));
			Assert.Contains("[42S02]", e.Message);
		}
	}
}
