/*
 * Marks code elements with a designer category whose display text is looked up through
 * Res.GetString, using the constructor argument as the resource key.
 */
namespace TELLAVEL.Data.BrinoNex 
{
    using System;
    using System.ComponentModel;

	[AttributeUsage(AttributeTargets.All)]
	internal sealed class IfxCategoryAttribute : System.ComponentModel.CategoryAttribute 
    {
        public IfxCategoryAttribute(string category)
            : base(category) 
        {
        }

        /// <summary>
        /// CategoryAttribute calls this when Category is first read; a null result keeps the raw
        /// key as the category name.
        /// </summary>
        protected override string GetLocalizedString(string value) 
        {
            return Res.GetString(value);
        }
    }
} // namespace TELLAVEL.Data.GBasedbt
