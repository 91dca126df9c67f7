namespace TELLAVEL.Data.BrinoNex
{
    using System.Text;

    /// <summary>
    /// The .NET encoding of a database locale's code set, used to write text for batch insert.
    /// </summary>
    internal static class DrameLiaEncoding
    {
        internal static Encoding GetEncoding(string charset)
        {
            switch (charset.ToLowerInvariant())
            {
                case "zh_cn.utf8":
                    return new UTF8Encoding(false);
                case "zh_cn.gb18030-2000":
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    return Encoding.GetEncoding("GB18030");
                default:
                    return null;
            }
        }
    }
}
