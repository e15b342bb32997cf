/*
 * Holds a connection's string and platform name and version so that XmlSerializer can write them
 * as attributes and read them back, and so they can be copied into a ModelConnection.
 */
using System;
using System.Xml.Serialization;
using IBM.Data.Tools.IBMObjects;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// A connection's saved settings, written as XML attributes.
	/// </summary>
	public class DataConn
	{
		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to build the object when
		/// reading it back.
		/// </summary>
		public DataConn()
		{
		}

		public DataConn(VSConnection vsConn, string dbPlatformName, string dbPlatformVersion)
		{
			// The string is read once, when the object is built, so later changes to the
			// connection are not reflected here.
			ConnectionString = vsConn.DbConnectionInst.ConnectionString;
			DbPlatformName = dbPlatformName;
			DbPlatformVersion = dbPlatformVersion;
		}

		[XmlAttribute("CONNECTIONSTRING")]
		public string ConnectionString { get; set; }

		[XmlAttribute("DBPLATFORMNAME")]
		public string DbPlatformName { get; set; }

		[XmlAttribute("DBPLATFORMVERSION")]
		public string DbPlatformVersion { get; set; }

		// InitializeModelConnection: copies this object to model
		public virtual void InitializeModelConnection(ref ModelConnection modelConn)
		{
			modelConn.ConnectionString = ConnectionString;
			modelConn.DbPlatformName = DbPlatformName;
			modelConn.DbPlatformVersion = DbPlatformVersion;
		}
	}
}
