using System;

namespace IBM.Data.Tools.Provider.Common
{
	/// <summary>
	/// Values shared between calls: the schema and name of the last procedure whose three-part
	/// name was built.
	/// </summary>
	public static class ProviderCommon
	{
		public static string SchemaNameHack;
		public static string SpNameHack;
	}
}
