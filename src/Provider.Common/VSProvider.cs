/*
 * Defines what a data provider offers the host. At construction it fills its feature and data-type
 * tables. Abstract methods test connection strings, wrap a DbConnection in a VSConnection, map
 * type names to DbType, build data adapters with or without generated insert, update and delete
 * commands, and derive routine parameters. FeatureList and VSDataTypeInfo are the shapes those
 * tables hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace IBM.Data.Tools.Provider.Common
{
	public enum ProviderFeature
	{
		SupportsActiveConnectScrollStatic,
		SupportsIDataAdapter,
		IsDotNetDataSource
	}

	public enum SupportEnum
	{
		True,
		False
	}

	/// <summary>
	/// The features a provider signs up for, read by the host.
	/// </summary>
	public class FeatureList : Dictionary<ProviderFeature, SupportEnum>
	{
		public void SetFeature(ProviderFeature feature, SupportEnum support)
		{
			// The indexer adds or replaces, so signing a feature up twice keeps the last value
			// instead of throwing as Add would.
			this[feature] = support;
		}
	}

	public class VSDataTypeInfo
	{
		public VSDataTypeInfo(DbType dbType, int size)
		{
			DbType = dbType;
			Size = size;
		}

		public DbType DbType { get; }
		public int Size { get; }
	}

	/// <summary>
	/// Base of the providers the add-in loads. The lists are filled while the constructor runs:
	/// InitializeFeatureList first, then SignUpFeatureList.
	/// </summary>
	public abstract class VSProvider
	{
		/// <summary>
		/// Both hooks run inside this base constructor, before a derived constructor's body, so
		/// they can rely only on the derived class's field initializers, which C# runs first. The
		/// five tables already exist, because their initializers run before this body.
		/// </summary>
		protected VSProvider()
		{
			InitializeFeatureList();
			SignUpFeatureList();
		}

		public string UserIDProperty { get; set; }
		public string ExtensionName { get; set; }

		public FeatureList ListOfFeatures { get; } = new FeatureList();
		public Dictionary<string, SupportEnum> ListOfDataTypeFeatures { get; } = new Dictionary<string, SupportEnum>();
		public Dictionary<string, VSDataTypeInfo> ListOfDataTypeInfoInst { get; } = new Dictionary<string, VSDataTypeInfo>();
		public Dictionary<string, DbType> ListOfDatabaseTypeToDbTypeInst { get; } = new Dictionary<string, DbType>();
		public Dictionary<string, string> ListOfDatabaseTypeToFWTypeInst { get; } = new Dictionary<string, string>();

		protected virtual void InitializeFeatureList()
		{
		}

		public virtual void SignUpFeatureList()
		{
		}

		public abstract string GetValidateKey();
		public abstract VSConnection CreateConnection(DbConnection dbConnection);
		public abstract VSConnection CreateConnection(DbConnection dbConnection, FilterInfo filterInfo);
		public abstract DbType ConvertToDbType(String typeName);
		public abstract VSDataAdapter CreateDataAdapter(VSCommand vsSelectCommand);
		public abstract VSDataAdapter CreateDASetAllCommands(VSCommand vsSelectCommand);
		public abstract VSDataAdapter CreateDASetInsertCommand(VSCommand vsSelectCommand);
		public abstract VSDataAdapter CreateDASetDeleteCommand(VSCommand vsSelectCommand);
		public abstract VSDataAdapter CreateDASetUpdateCommand(VSCommand vsSelectCommand);
		public abstract void DeriveParameters(ref VSCommand vsCmd);
		public abstract bool TestConn(string connStr, out string errorString);
	}
}
