// Stand-in for the Informix client: a command parameter. It keeps the row version that a data
// adapter reads its value from, which SqliteParameter does not.
using System.Data;
using Microsoft.Data.Sqlite;

namespace IBM.Data.Informix
{
    public class IfxParameter : SqliteParameter
    {
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
    }
}
