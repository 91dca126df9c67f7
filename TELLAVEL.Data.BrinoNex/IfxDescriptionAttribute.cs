/*
 * Description attribute whose constructor text is a resource key; the first read of Description
 * looks the key up with Res.GetString and stores the result, which later reads return.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.ComponentModel;

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class IfxDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Set before the lookup, so each instance looks up its key once.
        /// </summary>
        bool _replaced;

        public IfxDescriptionAttribute(string description)
            : base(description)
        {
        }

        /// <summary>
        /// The description key is replaced by its resource text on first read.
        /// </summary>
        public override string Description
        {
            get
            {
                if (!_replaced)
                {
                    _replaced = true;
                    DescriptionValue = Res.GetString(base.Description);
                }
                return base.Description;
            }
        }
    }
}
