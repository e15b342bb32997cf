// Stand-in for the IDE's data-tools types: the connection object that the IDE hands to an
// object identifier converter. Nothing of it is read here.
using System;

namespace Microsoft.VisualStudio.Data
{
    public class DataConnection
    {
    }

    [Flags]
    public enum DataObjectIdentifierFormat
    {
        None = 0,
        WithQuotes = 1,
        ForDisplay = 2
    }
}
