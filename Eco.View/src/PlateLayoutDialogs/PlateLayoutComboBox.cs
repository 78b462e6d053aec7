namespace Eco.View.PlateLayoutDialogs
{
	using System.Windows.Controls;
	using System.Reflection;

	/// <summary>
	/// This combo was added for AddPlateLayout so the Tab key would work properly
	/// </summary>
	public class PlateLayoutComboBox : ComboBox
	{
		/// <summary>
		/// Reads ComboBox's non-public HighlightedItem getter through reflection. If that getter is
		/// not found, the result is null.
		/// </summary>
		public object HighlightedItemEx
		{
			get
			{
				var mFlags = BindingFlags.Instance | BindingFlags.NonPublic;
				MethodInfo[] oMethods = typeof(ComboBox).GetMethods(mFlags);
				foreach (MethodInfo oItem in oMethods)
				{
					if (oItem.Name == "get_HighlightedItem")
					{
						var result = oItem.Invoke(this, null);
						return result;

					}
				}
				return null;
			}
		}
	}
}
