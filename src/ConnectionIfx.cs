/*
 * Gives the Informix connection its catalog readers: each Create method returns a new object bound
 * to this connection, so all of them share one DbConnection and its open state. CreateDataConn
 * passes ServerType and ServerVersion on as the platform name and version.
 */
using System;
using System.Data.Common;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.Provider.Informix
{
	/// <summary>
	/// The VSConnection for an Informix Dynamic Server ("IDS").
	/// </summary>
	public class ConnectionIfx : VSConnection
	{
		public ConnectionIfx(VSProvider provider, DbConnection dbConnection, string serverType, string serverVersion)
			: base(provider, dbConnection, serverType, serverVersion) {}

		public override VSFunc CreateVSFunc()
		{
			return new FunctionIfx(this);
		}

		public override VSIndex CreateVSIndex()
		{
			return new IndexIfx(this);
		}

		public override VSView CreateVSView()
		{
			return new ViewIfx(this);
		}

		public override DataConn CreateDataConn()
		{
			return new DataConnIfx(this, ServerType, ServerVersion);
		}
	}
}
