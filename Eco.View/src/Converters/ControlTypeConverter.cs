/*
 * Turns a sequence of control types into context-menu contents: one menu item per type, bound to
 * the manual-call command with the type's name as its parameter, followed by a separator and an
 * item for the clear-call command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Eco.View.Converters
{
    public class ControlTypeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IEnumerable<Eco.Model.ControlType> controlTypes = value as IEnumerable<Eco.Model.ControlType>;
            if (controlTypes == null)
            {
                // Anything else, null included, goes back unchanged so the binding still receives
                // a value.
                return value;
            }

            System.Windows.Data.CompositeCollection mItems = new System.Windows.Data.CompositeCollection();
            foreach (Eco.Model.ControlType controlType in controlTypes)
            {
                // The header shows CombinedName, but the command receives Name.
                mItems.Add(new MenuItem
                    {
                        Header = controlType.CombinedName,
                        Command = ViewCommands.ManualCallCmd,
                        CommandParameter = controlType.Name
                    });
            }

            mItems.Add(new Separator());

            mItems.Add(new MenuItem
                {
                    Header = "Clear Call Selected Wells",
                    Command = ViewCommands.ClearCallCmd
                });

            return mItems;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The built menu cannot be mapped back to control types, so only the forward direction
            // works.
            throw new NotSupportedException();
        }
    }
}
