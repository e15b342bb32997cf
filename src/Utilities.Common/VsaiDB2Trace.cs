using System;
using System.Diagnostics;

namespace IBM.Data.Tools.Utilities.Common
{
	/// <summary>
	/// Writes a component id, a point id within it and the data to System.Diagnostics.Trace.
	/// </summary>
	public static class VsaiDB2Trace
	{
		public static void FncEntry(int componentId)
		{
			Trace.WriteLine(componentId + ": entry");
		}

		public static void FncData(int componentId, int pointId, string data)
		{
			Trace.WriteLine(componentId + "." + pointId + ": " + data);
		}
	}

	public static class VsaiDB2TraceId
	{
		public const int Id214_FunctionIfx_GetDbObjectDetails = 214;
		public const int Id215_FunctionIfx_GetTableFunctionColumns = 215;
		public const int Id216_IndexIfx_GetDbObjectDetails = 216;
		public const int Id217_IndexIfx_GetDbObject = 217;
	}

	public static class TraceStatus
	{
		public const int Error = 1;
	}
}
