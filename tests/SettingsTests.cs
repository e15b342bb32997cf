/*
 * Checks the Informix provider's identifier converter and its serializable connection settings.
 * The converter tests pass arrays of name parts through ConvertToString and ConvertToIdentifier
 * under different format flags. The procedure test depends on a schema kept in static
 * ProviderCommon state between calls, so its assertions must stay in this order. The connection
 * test builds a database through Stores, round-trips a DataConnIfx through XmlSerializer, then
 * fills a ModelConnection from what was read back.
 */
using System;
using System.IO;
using IBM.Data.Tools.IBMObjects;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Informix;
using Microsoft.VisualStudio.Data;
using System.Xml.Serialization;
using Xunit;

namespace Tests
{
	public class SettingsTests
	{
		private readonly IfxObjectIdentifierConverter converter = new IfxObjectIdentifierConverter(new DataConnection());

		[Fact]
		public void Procedure_names_show_the_name_and_rebuild_the_remembered_schema()
		{
			object[] threeParts = { "informix", "order_total", "order_total" };

			Assert.Equal("order_total", converter.ConvertToString("Procedure", threeParts, DataObjectIdentifierFormat.ForDisplay));
			Assert.Equal("informix.order_total", converter.ConvertToString("Procedure", threeParts, DataObjectIdentifierFormat.None));
			// The conversions above leave the first part, informix, in this static field; the next
			// two-part call with a repeated name puts it back in front.
			Assert.Equal("informix", ProviderCommon.SchemaNameHack);
			Assert.Equal("informix.order_total", converter.ConvertToString("Procedure", new object[] { "order_total", "order_total" }, DataObjectIdentifierFormat.None));
			// Two differing parts are joined as given, with no remembered schema added.
			Assert.Equal("a.b", converter.ConvertToString("Procedure", new object[] { "a", "b" }, DataObjectIdentifierFormat.None));
		}

		[Fact]
		public void Table_names_are_quoted_and_quoted_parts_unquoted()
		{
			Assert.Equal("\"customer\"", converter.ConvertToString("Table", new object[] { "customer" }, DataObjectIdentifierFormat.WithQuotes));
			Assert.Equal("informix.customer", converter.ConvertToString("Table", new object[] { "informix", "customer" }, DataObjectIdentifierFormat.ForDisplay | DataObjectIdentifierFormat.WithQuotes));
			// With a schema present, WithQuotes alone gives only the quoted table name, while
			// ForDisplay above gives schema.table unquoted.
			Assert.Equal("\"Big Table\"", converter.ConvertToString("Table", new object[] { "informix", "Big Table" }, DataObjectIdentifierFormat.WithQuotes));
			// Parsing undoes quoting: a doubled quote becomes one, and the dot inside the quoted
			// part stays in the name, so the result has two parts.
			Assert.Equal(new object[] { "informix", "Big \"T\".x" }, converter.ConvertToIdentifier("Table", "\"informix\".\"Big \"\"T\"\".x\""));
		}

		[Fact]
		public void DataConnIfx_keeps_the_timeout_in_XML_drops_the_schema_and_fills_the_model()
		{
			Stores stores = new Stores();
			DataConnIfx dataConn = (DataConnIfx)stores.VSConn.CreateDataConn();
			dataConn.Timeout = 30;
			dataConn.CurrentSchema = "informix";
			XmlSerializer serializer = new XmlSerializer(typeof(DataConnIfx));
			StringWriter xml = new StringWriter();
			serializer.Serialize(xml, dataConn);

			Assert.Contains("TIMEOUT=\"30\"", xml.ToString());
			// The schema must not be written as a quoted attribute value; after reading back it is
			// null, and only the timeout survives.
			Assert.DoesNotContain("informix\"", xml.ToString());
			DataConnIfx readBack = (DataConnIfx)serializer.Deserialize(new StringReader(xml.ToString()));
			Assert.Equal(30, readBack.Timeout);
			Assert.Null(readBack.CurrentSchema);

			ModelConnection model = new ModelConnection();
			readBack.InitializeModelConnection(ref model);
			Assert.Equal(stores.Conn.ConnectionString, model.ConnectionString);
			Assert.Equal("IDS", model.DbPlatformName);
			Assert.Equal(30, model.Timeout);
			ModelConnection none = null;
			// A null model is refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => readBack.InitializeModelConnection(ref none));
		}
	}
}
