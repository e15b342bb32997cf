// Stand-in for the Informix client: the error a statement or a connection raises. The message
// begins with the SQLSTATE in brackets, as the server's does.
using System;
using System.Data.Common;

namespace IBM.Data.Informix
{
    public class IfxException : DbException
    {
        public IfxException(string message) : base(message)
        {
        }

        public IfxException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
