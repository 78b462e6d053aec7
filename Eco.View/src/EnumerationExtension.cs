using System;
using System.Linq;
using System.Windows.Markup;

namespace Eco.View
{
    /// <summary>
    /// The members of an enum as items, one per value, in value order.
    /// </summary>
    public class EnumerationExtension : MarkupExtension
    {
        private readonly Type _enumType;

        public EnumerationExtension(Type enumType)
        {
            _enumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Aliases (e.g. ColorBy.Well = Assay) share a value and give one item.
            return Enum.GetValues(_enumType).Cast<object>().Distinct().ToArray();
        }
    }
}
