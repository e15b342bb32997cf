using System;
using System.Text.RegularExpressions;

namespace IBM.Data.Tools.Utilities.Common
{
	public enum FormatFlags
	{
		RemoveQuotingINF
	}

	/// <summary>
	/// Quotes and unquotes identifiers the way the server reads them: a plain lower-case name
	/// stands as it is, any other goes in double quotes with inner double quotes doubled.
	/// </summary>
	public static class SQLIdentifierFormatter
	{
		public static string FormatModelIdentifierIDS(string name)
		{
			if (Regex.IsMatch(name, @"^[_a-z][_a-z0-9$]*$"))
				return name;
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		public static string ParseUserIdentifier(string identifierPart, FormatFlags flags)
		{
			if (identifierPart.Length > 1 && identifierPart.StartsWith("\"") && identifierPart.EndsWith("\""))
				return identifierPart.Substring(1, identifierPart.Length - 2).Replace("\"\"", "\"");
			return identifierPart;
		}
	}
}
