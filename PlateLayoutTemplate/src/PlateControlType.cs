/*
 * Control type record with a full name, an abbreviation and a packed color.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lorroza.Enumerations;

namespace PlateLayoutTemplate
{
    [Display("Control Type")]
    public class PlateControlType : PlateBase
    {
		[Display("Control Type Name")]
        public string Name { get; set; }

		[Display("Abbreviation")]
        public string ShortName { get; set; }

        /// <summary>
        /// Validator reports abbreviations longer than this, so "NC" passes and "NTC" does not.
        /// </summary>
        public static int MaxShortnameLength = 2;
		
		public int Color {get;set;}

        public override string GetMessageHeader()
        {
            return string.Format("Control Type \"{0}\"", Name);
        }
    }
}
