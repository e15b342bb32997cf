// Stand-in for the Informix client: fills DataTables through an IfxCommand and writes their
// changes back through the commands it is given.
using System.Data.Common;

namespace IBM.Data.Informix
{
    public class IfxDataAdapter : DbDataAdapter
    {
        public IfxDataAdapter(IfxCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
