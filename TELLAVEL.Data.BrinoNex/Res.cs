namespace TELLAVEL.Data.BrinoNex
{
    using System.Resources;

    /// <summary>
    /// The provider's text, read from the embedded resource file Res.restext.
    /// </summary>
    internal static class Res
    {
        static readonly ResourceManager _resources = new ResourceManager("TELLAVEL.Data.BrinoNex.Res", typeof(Res).Assembly);

        internal static string GetString(string key)
        {
            return _resources.GetString(key);
        }

        internal static string IfxCommand_Prepare_ExpectsAnOpenConnection
        {
            get { return GetString("IfxCommand_Prepare_ExpectsAnOpenConnection"); }
        }
    }
}
