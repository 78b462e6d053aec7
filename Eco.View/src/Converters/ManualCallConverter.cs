/*
 * Multi-binding converter that reports the call type shared by a set of selected wells and, in
 * reverse, applies a chosen call type through the main window. The forward direction expects a
 * collection of well IDs and a GraphViewModel, and it looks each ID up in that view model. The
 * reverse direction passes the chosen role's name to MainWindow.DoManualCall.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Eco.Model;
using Eco.ViewModel;

namespace Eco.View.Converters
{
    public class ManualCallConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other shape of input yields 0 rather than a role.
            if (value.Length == 2 && value[0] is System.Collections.Generic.IEnumerable<int> && value[1] is GraphViewModel)
            {
                return DetermineCommonManualCall(value[0] as IEnumerable<int>, value[1] as GraphViewModel);
            }
            
            return 0;
        }

        /// <summary>
        /// Result is null both when two considered wells differ and when no well is considered.
        /// </summary>
        private object DetermineCommonManualCall(IEnumerable<int> collection, GraphViewModel graphViewModel)
        {
            AssayRole manualCall = null;
            foreach (int index in collection)
            {
                WellRow wellRow = graphViewModel.GetWellRowByID(index);
                // Wells that are not found, or whose role is not the unknown role, are skipped.
                if (wellRow != null && wellRow.WellSlot.AssayRole != null && wellRow.WellSlot.AssayRole == AssayRole.UnknownRole)
                {
                    if (manualCall == null)
                    {
                        manualCall = wellRow.WellSlot.CallType;
                    }
                    else if (wellRow.WellSlot.CallType != manualCall)
                    {
                        // The first mismatch ends the scan: calls A, A, B give null.
                        return null;
                    }
                }
            }

            return manualCall;
        }

        public object[] ConvertBack(object value, System.Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            MainWindow mw = Application.Current.MainWindow as MainWindow;
            // A null or non-AssayRole value makes no call.
            if (mw != null && value != null && value is AssayRole)
            {
                mw.DoManualCall(null, (value as AssayRole).Name);
            }

            // The two inner bindings are OneWay, so these nulls are not written back to the selection
            // or the view model.
            return new List<object> { null, null }.ToArray();
        }
    }
}
