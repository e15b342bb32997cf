using System;
using System.Data.Common;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Provider.Informix;

namespace IBM.Data.Tools.Provider.Common
{
	/// <summary>
	/// A provider's connection to one server, and the factory of the objects that read its
	/// catalog.
	/// </summary>
	public abstract class VSConnection
	{
		protected VSConnection(VSProvider provider, DbConnection dbConnection, string serverType, string serverVersion)
		{
			Provider = provider;
			DbConnectionInst = dbConnection;
			ServerType = serverType;
			ServerVersion = serverVersion;
		}

		public VSProvider Provider { get; }
		public DbConnection DbConnectionInst { get; }
		public string ServerType { get; }
		public string ServerVersion { get; }

		public abstract VSFunc CreateVSFunc();
		public abstract VSIndex CreateVSIndex();
		public abstract VSView CreateVSView();
		public abstract DataConn CreateDataConn();
	}

	/// <summary>
	/// Chooses the VSConnection for a server's type.
	/// </summary>
	public class VSConnectionManager
	{
		private static readonly VSConnectionManager manager = new VSConnectionManager();

		private VSConnectionManager()
		{
		}

		public static VSConnectionManager GetManager()
		{
			return manager;
		}

		/// <summary>
		/// Gives null for a server type that no VSConnection handles.
		/// </summary>
		public VSConnection GetConnection(string serverType, string serverVersion, VSProvider provider, DbConnection dbConnection)
		{
			if (serverType == "IDS")
				return new ConnectionIfx(provider, dbConnection, serverType, serverVersion);
			return null;
		}
	}
}
