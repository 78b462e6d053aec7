/*
 * Sample record: a name written under the heading "Sample Name" and a packed color, labelled
 * "Sample" in messages.
 */
using System.Diagnostics.CodeAnalysis;
using Eco.Common;

namespace PlateLayoutTemplate
{
    [Display("Sample")]
    public class PlateSample : PlateBase
    {
		[Display("Sample Name")]
        public string Name { get; set; }
		
		public int Color {get;set;}
		
        public override string GetMessageHeader()
        {
            return string.Format("Sample \"{0}\"", Name);
        }
    }
}
