namespace TELLAVEL.Data.BrinoNex
{
    using System.Data.Common;

    /// <summary>
    /// An error the database or its call-level interface returned; the message holds each
    /// diagnostic record's SQLSTATE and text.
    /// </summary>
    public sealed class IfxException : DbException
    {
        internal IfxException(string errors, Ifx32.RETCODE retcode)
            : base(errors, (int)retcode)
        {
        }
    }
}
