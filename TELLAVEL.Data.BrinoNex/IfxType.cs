/*
 * Lists the provider's column and parameter types. TypeMap links each one to a DbType, a .NET
 * type, and native SQL and C types.
 */
namespace TELLAVEL.Data.BrinoNex
{
    public enum IfxType
    {
        BigInt,
        Blob,
        Boolean,
        Byte,
        Char,
        Clob,
        Cursor,
        Date,
        DateTime,
        Decimal,
        Float,
        Integer,
        LVarChar,
        NVarChar,
        SmallFloat,
        SmallInt,
        Text,
        Udt,
        VarChar
    }
}
