using System;
using System.Collections.Generic;

namespace IBM.Data.Tools.Provider.Common
{
	/// <summary>
	/// LIKE patterns that narrow a listing by schema and by name. The conditions are spliced into
	/// the callers' SQL text, so single quotes are doubled.
	/// </summary>
	public class FilterInfo
	{
		public string SchemaPattern { get; set; }
		public string NamePattern { get; set; }

		public string GetFilterString(string schemaColumn, string nameColumn)
		{
			return GetFilterString(schemaColumn, nameColumn, false);
		}

		/// <summary>
		/// Gives "" when neither pattern is set; else the conditions after " WHERE ", or after
		/// " AND " where the caller appends them to a WHERE of its own.
		/// </summary>
		public string GetFilterString(string schemaColumn, string nameColumn, bool appendToWhere)
		{
			List<string> conditions = new List<string>();
			if (!String.IsNullOrEmpty(SchemaPattern))
				conditions.Add("RTRIM(" + schemaColumn + ") LIKE '" + SchemaPattern.Replace("'", "''") + "'");
			if (!String.IsNullOrEmpty(NamePattern))
				conditions.Add("RTRIM(" + nameColumn + ") LIKE '" + NamePattern.Replace("'", "''") + "'");
			if (conditions.Count == 0)
				return "";
			return (appendToWhere ? " AND " : " WHERE ") + String.Join(" AND ", conditions);
		}
	}
}
