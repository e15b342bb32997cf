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

	/// <summary>
	/// A provider's data adapter; the provider that made it is not kept.
	/// </summary>
	public class VSDataAdapter
	{
		public VSDataAdapter(DbDataAdapter dbDataAdapter, VSProvider provider)
		{
			DbDataAdapterInst = dbDataAdapter;
		}

		public DbDataAdapter DbDataAdapterInst { get; }
	}
}
