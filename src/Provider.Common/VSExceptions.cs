/*
 * Two exception types, one for data-type failures and one for failures in creating a connection,
 * each carrying a message and optionally an inner exception and adding no members of their own.
 */
using System;

namespace IBM.Data.Tools.Provider.Common
{
	public class VSDataTypeException : Exception
	{
		public VSDataTypeException(string message) : base(message) {}

		public VSDataTypeException(string message, Exception innerException) : base(message, innerException) {}
	}

	public class CreateConnectionException : Exception
	{
		public CreateConnectionException(string message) : base(message) {}

		public CreateConnectionException(string message, Exception innerException) : base(message, innerException) {}
	}
}
