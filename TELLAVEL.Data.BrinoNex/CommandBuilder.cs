namespace TELLAVEL.Data.Common
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Base of the provider's command builders; an adapter keeps one builder's RowUpdating handler
    /// at a time.
    /// </summary>
    public abstract class CommandBuilder : Component
    {
        /// <summary>
        /// The first delegate of the invocation list whose target is a command builder, else null.
        /// </summary>
        internal static Delegate FindBuilder(MulticastDelegate mcd)
        {
            if (null != mcd)
            {
                foreach (Delegate d in mcd.GetInvocationList())
                {
                    if (d.Target is CommandBuilder)
                    {
                        return d;
                    }
                }
            }
            return null;
        }
    }
}
