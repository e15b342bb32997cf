using System;
using System.Data.Common;

namespace IBM.Data.Tools.Provider.Common
{
	public class VSCommand
	{
		public VSCommand(DbCommand dbCommand)
		{
			DbCommandInst = dbCommand;
		}

		public DbCommand DbCommandInst { get; }
	}

	public class VSDataAdapter
	{
		public VSDataAdapter(DbDataAdapter dbDataAdapter, VSProvider provider)
		{
			DbDataAdapterInst = dbDataAdapter;
			Provider = provider;
		}

		public DbDataAdapter DbDataAdapterInst { get; }
		public VSProvider Provider { get; }
	}
}
