/*
 * A serializable WellRow subtype whose text form is the base row's text followed by a comma and
 * space.
 */
using System;
using System.Text;

namespace Eco.Model
{
	[Serializable]
	public class HrmWellRow : WellRow
	{
		public HrmWellRow(object obj) { }

		public HrmWellRow(WellSlot slot, int fileHandle) : base(slot, fileHandle) { }

		public override string ToString()
		{
			StringBuilder aSb = new StringBuilder();
			// If the base text is "A1", the result is "A1, ".
			aSb.AppendFormat("{0}, ", base.ToString());
			return aSb.ToString();
		}
	}
}
