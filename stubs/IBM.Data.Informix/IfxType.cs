// Stand-in for the Informix client: its type names, each with the value of the DbType it
// stands for. BYTE is left out; the provider maps it by hand.
using System.Data;

namespace IBM.Data.Informix
{
    public enum IfxType
    {
        Char = DbType.StringFixedLength,
        SmallInt = DbType.Int16,
        Integer = DbType.Int32,
        Float = DbType.Double,
        SmallFloat = DbType.Single,
        Decimal = DbType.Decimal,
        Serial = DbType.Int32,
        Date = DbType.Date,
        Money = DbType.Currency,
        DateTime = DbType.DateTime,
        Text = DbType.String,
        VarChar = DbType.String,
        Interval = DbType.Object,
        NChar = DbType.StringFixedLength,
        NVarChar = DbType.String,
        Int8 = DbType.Int64,
        Serial8 = DbType.Int64,
        Set = DbType.Object,
        MultiSet = DbType.Object,
        List = DbType.Object,
        Row = DbType.Object,
        Collection = DbType.Object,
        LVarChar = DbType.String,
        Boolean = DbType.Boolean,
        Blob = DbType.Binary,
        Clob = DbType.String
    }
}
