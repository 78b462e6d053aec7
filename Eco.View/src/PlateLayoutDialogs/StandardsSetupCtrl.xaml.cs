/*
 * Lets the user build an assay's list of standard quantities and assign them to selected plate
 * wells. Quantities come either from a dilution series computed by CalculateBtnClick or from
 * per-row edits checked by ValidateStandardQuantity. CalculateBtnClick ends the list with 0, and
 * ValidateStandardQuantity adds a 0 when none is present. That 0 entry is the blank row where a
 * new value is typed, and UpdateQuantities inserts new values before it. The selected assay, the
 * Apply button and the last focused quantity box are held in static fields, so the static methods
 * work on whichever control set them last. Init must run after the DataContext is set, since the
 * instance handlers read _mainViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eco.Model;
using Eco.Model.Messages;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Eco.ViewModel;
using Eco.Common;

namespace Eco.View.PlateLayoutDialogs
{
  /// <summary>
  /// Interaction logic for StandardsSetupCtrl.xaml
  /// </summary>
  public partial class StandardsSetupCtrl
  {
    /// <summary>
    /// Possible Units for Assay.
    /// </summary>
    private static readonly string[] AvailableUnitTypes = new string[] {"copies", "copies/µl", "ng", "ng/µl", "pg", "pg/µl", "pM"};
    
    /// <summary>
    /// Set by Init from the DataContext and read by the instance handlers, so it stays null until
    /// Init runs.
    /// </summary>
    private MainViewModel _mainViewModel;
    
    public StandardsSetupCtrl()
    {
      InitializeComponent();      
      PopulateAvailableUnitsCombo();

      // Stored statically so the static EnableApplyQuantitiesButton can reach the button; it must
      // follow InitializeComponent, which creates ApplyQuantities.
      _appliedStandardBtn = ApplyQuantities;
    }

    public void Init()
    {
      _mainViewModel = DataContext as MainViewModel;

      // Set after _mainViewModel because changing the selection can raise
      // AssayCombobox_SelectionChanged, which passes _mainViewModel to
      // EnableApplyQuantitiesButton.
      standardAssayCombobox.SelectedIndex = 0;
    }

    /// <summary>
    /// Returns the Selected Assay from Assay selection combo.
    /// </summary>
    public static Assay SelectedAssay { get; private set; }

    #region Available Units

    private void PopulateAvailableUnitsCombo()
    {
      AvailableUnitsCombo.ItemsSource = AvailableUnitTypes;
      AvailableUnitsCombo.SelectedIndex = 0;
    }

    #endregion
    
    #region Apply Standard Quantities

    /// <summary>
    /// Static, so with several instances of this control the one constructed last owns the button.
    /// </summary>
    private static Button _appliedStandardBtn;
    private void ApplyStandardsBtnClick(object sender, RoutedEventArgs e)
    {
      var mainViewModel = DataContext as MainViewModel;
      if(mainViewModel == null) return;

      // Only well indexes are kept; the geometry helpers below treat an index as row *
      // MaxWellColumns + column.
      var selectedWellIndexes = mainViewModel.PlateViewModel.SelectedWells.Select(well => well.Index).ToList();
      if(selectedWellIndexes.Count > 0)
      {
        AssignQuantityRangeOnDimension(mainViewModel, selectedWellIndexes);        
        PlateLayout.UpdateAssayRoleComboBoxSelection(mainViewModel);
      }
    }

    private void AssignQuantityRangeOnDimension(MainViewModel mainViewModel, List<int> selectedWellIndexes)
    {
      // Excludes the trailing 0 blank entry; for example, quantities 100, 10, 1, 0 give 3.
      var quantityCount = SelectedAssay.Quantities.Count - 1;
      var selectedCountOnY = GetSelectedWellsCountOnY(selectedWellIndexes);
      // A vertical run of selected wells as long as the quantity list uses the
      // MaxWellRows/MaxWellColumns pair; any other selection, including a horizontal run, uses
      // MaxWellColumns and 1.
      if( selectedCountOnY == quantityCount)
      {
        mainViewModel.PlateViewModel.AssignQuantityRange(SelectedAssay, selectedWellIndexes, PlateLayout.MaxWellRows, PlateLayout.MaxWellColumns);
      }
      else
      {
        mainViewModel.PlateViewModel.AssignQuantityRange(SelectedAssay, selectedWellIndexes, PlateLayout.MaxWellColumns, 1);      
      }
      // Redraws the plate in role mode so the new assignments show.
      Messenger.Default.Send(new RenderWells(RenderMode.Role));
    }

    /// <summary>
    /// Forwards PlateLayout's navigation commands so this control's XAML can bind to them.
    /// </summary>
    public ICommand MoveToPrevCommand
    {
      get { return PlateLayout.MoveToPrevCommand; }
    }
    public ICommand MoveToNextCommand
    {
      get { return PlateLayout.MoveToNextCommand; }
    }

    #endregion Apply Standard Quantities

    #region Quantity Standard Calculation

    private void CalculateBtnClick(object sender, RoutedEventArgs e)
    {
      var mainViewModel = DataContext as MainViewModel;
      // Without an assay there is nowhere to store the series.
      if(mainViewModel == null || SelectedAssay == null) return;

      int numPoints;
      double startQty, dilutionFactor;
      // Any entry that fails to parse or is out of range leaves the stored settings and quantities unchanged.
      if(!string.IsNullOrEmpty(ValidateNumberOfPoints(NumberOfPoints.Text, out numPoints)) || !string.IsNullOrEmpty(ValidateStartingQuantity(StartingQuantity.Text, out startQty)) || !string.IsNullOrEmpty(ValidateDilutionFactor(DilutionFactor.Text, out dilutionFactor)))
      {
        return;
      }

      // The parsed settings are saved to the assay before the series is built.
      SelectedAssay.StdNumPoints = numPoints;
      SelectedAssay.StdStartQty = startQty;
      SelectedAssay.StdDilutionFactor = dilutionFactor;

      var calculatedQuantities = new List<double>();
      // Each point divides the previous one by the dilution factor: 3 points from 100 with factor
      // 10 give 100, 10, 1. Because the factor is greater than 1, the values fall strictly and
      // contain no duplicates.
      for (var i = 0; i < numPoints; i++)
      {
        calculatedQuantities.Add(startQty);
        startQty /= dilutionFactor;
      }
      // Add a 0 value quantity when calculating.
      calculatedQuantities.Add(0);

      // Replacing the whole collection discards any hand-entered quantities; the button state is
      // then rechecked against the new count.
      SelectedAssay.Quantities = new ObservableCollection<double>(calculatedQuantities);
      EnableApplyQuantitiesButton(mainViewModel);
    }

    private void QuantityValue_KeyUp(object sender, KeyEventArgs e)
    {
      var quantityTextBox = sender as TextBox;
      if (quantityTextBox == null) return;

      // Delete in a box that still has text is ordinary editing and is ignored.
      if (e.Key == Key.Delete && !string.IsNullOrEmpty(quantityTextBox.Text)) return;
      // Only Enter, or a Delete that leaves the box empty, goes further.
      if (!(e.Key == Key.Delete || e.Key == Key.Enter)) return;


      // An emptied box on a real quantity row, whether left by Enter or Delete, asks to delete
      // that quantity; the 0 blank row and non-empty text go to validation instead.
      if (string.IsNullOrEmpty(quantityTextBox.Text) && !Equals(quantityTextBox.DataContext, 0d))
      {
        ConfirmQuantityDeletion(quantityTextBox);
      }
      else
      {
        ValidateStandardQuantity(_mainViewModel, quantityTextBox);
      }
    }

    private void QuantityValue_LostFocus(object sender, RoutedEventArgs e)
    {
      // The cast may give null, in which case ValidateStandardQuantity falls back to
      // _currentTextBox.
      ValidateStandardQuantity(_mainViewModel, sender as TextBox);
    }

    /// <summary>
    /// Validates if Quantity textbox value is Valid.
    /// </summary>
    public static void ValidateStandardQuantity(MainViewModel mainViewModel, TextBox quantityTextBox)
    {

      // Falls back to the last focused quantity box when the caller passes none.
      if (quantityTextBox == null && _currentTextBox != null)
      {
        quantityTextBox = _currentTextBox;
      }

      // Skips calls with no assay or box, and rows whose DataContext VisualUtility reports as a
      // sentinel object.
      if (SelectedAssay == null || quantityTextBox == null || Eco.Common.VisualUtility.IsSentinelObject(quantityTextBox.DataContext))
      {
        return;
      }

      // Allows digits with an optional point and exponent, such as 1.5E+3. There is no sign, so -5
      // is rejected, while an empty string passes and parses below as 0.
      if (!Regex.IsMatch(quantityTextBox.Text, @"^[0-9]*[.]?[0-9]*([Ee][+-]?[0-9]+)?$"))
      {
        ShowErrorMessage(mainViewModel, quantityTextBox, "Input was not properly formatted.\nWere you trying to enter an exponential value?");
        return;
      }

      double newQuantityValue;
      // A failed parse, such as for "." or an empty box, leaves 0, which the zero check rejects
      // unless the row already holds 0.
      double.TryParse(quantityTextBox.Text, out newQuantityValue);

      // Do not validate if value is unchanged (should have already been validated).
      if (Equals(quantityTextBox.DataContext, newQuantityValue))
      {
        // This early return also skips the trailing-zero check below.
        return;
      }
      else if (Equals(newQuantityValue, 0d))
      {
        ShowErrorMessage(mainViewModel, quantityTextBox, "Enter a value greater than zero.");
      }
      else if (SelectedAssay.Quantities.Any(item => item.Equals(newQuantityValue)))
      {
        // Uses exact double equality, so 1 and 1.0 match but values that differ only in a late
        // digit do not.
        ShowErrorMessage(mainViewModel, quantityTextBox, "Duplicate quantity value.\nPlease enter a unique value.");
      }
      else
      {
        UpdateQuantities(mainViewModel, quantityTextBox, newQuantityValue);
      }

      // Do not add another 0 value quantity if there is already the "Empty" quantity.
      if (!SelectedAssay.Quantities.Any(item => item.Equals(0d)))
      {
        // Runs after the error branches too, restoring the blank row if the list has no 0 entry.
        SelectedAssay.Quantities.Add(0);
      }
    }

    private static void UpdateQuantities(MainViewModel mainViewModel, TextBox quantityTextBox, double newQuantityValue)
    {
      // A DataContext of 0 marks the blank row: the new value goes just before the trailing 0, and
      // the box is reset so the blank row shows 0 again.
      if (Equals(quantityTextBox.DataContext, 0d))
      {
        SelectedAssay.Quantities.Insert(SelectedAssay.Quantities.Count - 1, newQuantityValue);
        quantityTextBox.Text = "0";
        // Button state depends on the quantity count, which has just grown by one.
        EnableApplyQuantitiesButton(mainViewModel);
      }
      else
      {
        // Editing an existing row moves wells holding the old value to the new one while
        // DataContext still holds the old value. Only then is the list entry replaced and the
        // binding pushed.
        var bind = quantityTextBox.GetBindingExpression(TextBox.TextProperty);
        if (bind != null)
        {
          mainViewModel.PlateViewModel.ApplyStandardQuantityToAllWells(SelectedAssay, (double)quantityTextBox.DataContext, newQuantityValue);

          UpdateToNewQuantityValue(quantityTextBox, newQuantityValue);
          bind.UpdateSource();
        }
      }
    }

    private static void UpdateToNewQuantityValue(TextBox quantityTextBox, double newQuantityValue)
    {
      // Skips the last entry, the 0 blank row, and replaces only the first entry equal to the old
      // value.
      for (var i = 0; i < SelectedAssay.Quantities.Count - 1; i++)
      {
        if (Equals(SelectedAssay.Quantities[i], (double)quantityTextBox.DataContext))
        {
          SelectedAssay.Quantities[i] = newQuantityValue;
          return;
        }
      }
    }

    private void ConfirmQuantityDeletion(TextBox quantityTextBox)
    {
      const string deletePrompt = "Delete Standard Quantity";
      var deleteConfirmResult = _mainViewModel.DialogService.ShowMessage("This will delete the current quantity.\nAre you sure you want to continue?", deletePrompt, DialogButton.YesNo, DialogImage.Warning);
      if (deleteConfirmResult == DialogResponse.Yes)
      {
        // Detaching LostFocus around the removal keeps a focus change during it from running
        // ValidateStandardQuantity on this box; the handler is reattached afterwards.
        quantityTextBox.LostFocus -= QuantityValue_LostFocus;
        // The value is read before the removal, which disconnects the row's data context.
        var deletedQuantity = (double)quantityTextBox.DataContext;
        SelectedAssay.Quantities.Remove(deletedQuantity);
        // Wells that carried the quantity lose it too, so the plate and the list agree.
        _mainViewModel.Study.RemoveQuantityFromWellSlots(deletedQuantity);
        quantityTextBox.LostFocus += QuantityValue_LostFocus;
        EnableApplyQuantitiesButton(_mainViewModel);
        
        // Cleared so a later fallback in ValidateStandardQuantity does not use the deleted row's
        // box.
        _currentTextBox = null;
      }
      else
      {
        // Declining restores the shown text from the bound quantity.
        quantityTextBox.Text = quantityTextBox.DataContext.ToString();
        quantityTextBox.SelectAll();
      }
    }

    private static void ShowErrorMessage(MainViewModel mainViewModel, TextBox quantityTextBox, string msg)
    {
      const string invalidMsg = "Invalid Standard Quantity";
      mainViewModel.DialogService.ShowMessage(msg, invalidMsg, DialogButton.OK, DialogImage.Warning);
      // The rejected text is replaced by the bound value and selected so the user can retype it.
      quantityTextBox.Text = quantityTextBox.DataContext.ToString();
      quantityTextBox.SelectAll();
    }

    /// <summary>
    /// Applies the quantity to the List of Selected wells in PlateViewModel.
    /// </summary>
    private void ApplyQuantity_Click(object sender, RoutedEventArgs e)
    {
      // The clicked button sits in a GridView row, and that row's QuantityValue box supplies the
      // quantity.
      var presenter = VisualUtility.FindVisualParent<GridViewRowPresenter>(sender as Button);
      if (presenter == null) return;

      var quantityTextBox = VisualUtility.FindVisualChild<TextBox>(presenter, "QuantityValue");
      if (quantityTextBox == null) return;

      double standardQuantity;
      // Unparsable text ends the click without feedback.
      if (!double.TryParse(quantityTextBox.Text, out standardQuantity)) return;

      _mainViewModel.PlateViewModel.ApplyStandardQuantity(SelectedAssay, standardQuantity);
      PlateLayout.UpdateAssayRoleComboBoxSelection(_mainViewModel);
      // After applying, the role combo selection, the dye conflict check and the plate drawing are
      // refreshed in that order.
      _mainViewModel.PlateViewModel.CurrentSelectedExperiment.PlateLayout.CheckDyeConflict();
      Messenger.Default.Send(new RenderWells(RenderMode.Role));
    }

    #endregion

    #region Validate Textbox

    private void NumberOfPoints_KeyUp(object sender, KeyEventArgs e)
    {
      if(e.Key != Key.Enter) return;

      // The cast may give null, in which case ValidateNumberOfPointsTextbox skips parsing.
      ValidateNumberOfPointsTextbox(sender as TextBox);
    }
    private void NumberOfPoints_LostFocus(object sender, RoutedEventArgs e)
    {
      ValidateNumberOfPointsTextbox(sender as TextBox);
    }

    private void ValidateNumberOfPointsTextbox(TextBox numPointsTextBox)
    {
      var errorMsg = string.Empty;
      var numPointsValue = 0;
      // A missing or empty box skips the range check, leaving no error and a value of 0, which is
      // then stored.
      if(numPointsTextBox != null && !string.IsNullOrEmpty(numPointsTextBox.Text))
      {
        // If this was called from LostFocus event, do validation only.
        errorMsg = ValidateNumberOfPoints(numPointsTextBox.Text, out numPointsValue);
      }
      ValidateTextBox(numPointsTextBox, errorMsg);
      if(string.IsNullOrEmpty(errorMsg))
      {
        // Only a valid value is stored; an invalid one just marks the box.
        SelectedAssay.StdNumPoints = numPointsValue;
      }
    }

    public static string ValidateNumberOfPoints(string numPoints, out int numPointsValue)
    {
      var errorMsg = string.Empty;
      var corrected = string.Empty;
      // Unparsable text leaves 0, which falls below the lower bound.
      int.TryParse(numPoints, out numPointsValue);

      // Allowed range is 2 to 48 inclusive; for example, "50" produces a message naming 50 and the
      // bounds 2 - 48.
      if (numPointsValue < 2)
      {
        corrected = 2.ToString();
      }
      else if (numPointsValue > 48)
      {
        corrected = 48.ToString();
      }

      // corrected only flags that a bound was crossed; its text is not used.
      if (!string.IsNullOrEmpty(corrected))
      {
        errorMsg = string.Format("Entered value {0} is outside of the allowed range.\n" +
                                 "Please re-enter an integer from {1} - {2}\n(inclusive).",
                                 numPointsValue, 2, 48);
      }
      // An empty string means valid; numPointsValue is set in either case.
      return errorMsg;
    }

    private void StartingQuantity_KeyUp(object sender, KeyEventArgs e)
    {
      if(e.Key != Key.Enter) return;

      ValidateStartingQuantityTextbox(sender as TextBox);
    }
    private void StartingQuantity_LostFocus(object sender, RoutedEventArgs e)
    {
      ValidateStartingQuantityTextbox(sender as TextBox);
    }

    private void ValidateStartingQuantityTextbox(TextBox startingQuantityTextBox)
    {
      var errorMsg = string.Empty;
      var startingQuantityValue = 0.0;
      if (startingQuantityTextBox != null && !string.IsNullOrEmpty(startingQuantityTextBox.Text))
      {
        // If this was called from LostFocus event, do validation only.
        errorMsg = ValidateStartingQuantity(startingQuantityTextBox.Text, out startingQuantityValue);
      }
      ValidateTextBox(startingQuantityTextBox, errorMsg);
      if(string.IsNullOrEmpty(errorMsg))
      {
        SelectedAssay.StdStartQty = startingQuantityValue;
      }
    }

    public static string ValidateStartingQuantity(string startingQuantity, out double startingQuantityValue)
    {
      var errorMsg = string.Empty;
      Double.TryParse(startingQuantity, out startingQuantityValue);
      // Zero, negatives and unparsable text (parsed as 0) fail.
      if (startingQuantityValue <= 0)
      {
        errorMsg = string.Format("Starting Quantity must be greater than {0}.", 0);
      }
      return errorMsg;
    }

    private void DilutionFactor_KeyUp(object sender, KeyEventArgs e)
    {
      if(e.Key != Key.Enter) return;

      ValidateDilutionFactorTextbox(sender as TextBox);
    }
    private void DilutionFactor_LostFocus(object sender, RoutedEventArgs e)
    {
      ValidateDilutionFactorTextbox(sender as TextBox);
    }

    private void ValidateDilutionFactorTextbox(TextBox dilutionFactorTextBox)
    {
      var errorMsg = string.Empty;
      var dilutionFactorValue = 0.0;
      if(dilutionFactorTextBox != null && !string.IsNullOrEmpty(dilutionFactorTextBox.Text))
      {              
        // If this was called from LostFocus event, do validation only.
        errorMsg = ValidateDilutionFactor(dilutionFactorTextBox.Text, out dilutionFactorValue);
      }
      ValidateTextBox(dilutionFactorTextBox, errorMsg);
      if(string.IsNullOrEmpty(errorMsg))
      {
        SelectedAssay.StdDilutionFactor =  dilutionFactorValue;
      }
    }

    public static string ValidateDilutionFactor(string dilutionFactor, out double dilutionFactorValue)
    {
      var errorMsg = string.Empty;
      Double.TryParse(dilutionFactor, out dilutionFactorValue);
      // The factor must exceed 1 so each point is smaller than the last. With 1 every point would
      // be equal, and values below 1 would make the series grow.
      if(dilutionFactorValue <= 1)
      {
        errorMsg = string.Format("Dilution Factor must be greater than {0}.", 1);
      }
      return errorMsg;
    }

    private static void ValidateTextBox(TextBox txtBox, string errorMsg)
    {          
      var expression = BindingOperations.GetBindingExpression(txtBox, TextBox.TextProperty);
      var expressionBase = BindingOperations.GetBindingExpressionBase(txtBox, TextBox.TextProperty);
      // The ExceptionValidationRule only satisfies ValidationError's constructor; the text shown
      // comes from ErrorContent.
      var error = new ValidationError(new ExceptionValidationRule(), expression) {ErrorContent = errorMsg};
      if(string.IsNullOrEmpty(errorMsg))
      {
        // An empty message clears any earlier mark, so a corrected entry is no longer shown as
        // invalid.
        Validation.ClearInvalid(expressionBase);
      }
      else
      {
        Validation.MarkInvalid(expressionBase, error);
      }
    }

    /// <summary>
    /// Last quantity box that got focus, shared statically with ValidateStandardQuantity as its
    /// fallback.
    /// </summary>
    private static TextBox _currentTextBox;
    private void QuantityValue_GotFocus(object sender, RoutedEventArgs e)
    {
      _currentTextBox = sender as TextBox;
      _currentTextBox.SelectAll();
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      var txtBox = sender as TextBox;
      if(txtBox != null)
      {
        txtBox.SelectAll();
      }
    }

    #endregion

    #region Apply Button Enable/Disable Condition

    public static void EnableApplyQuantitiesButton(MainViewModel mainViewModel)
    {
      _appliedStandardBtn.IsEnabled = IsMatchingQuantitySelection(mainViewModel);
    }

    private static bool IsMatchingQuantitySelection(MainViewModel mainViewModel)
    {
      if (SelectedAssay == null) return false;

      // Counts quantities without the trailing 0 blank entry.
      var quantityCount = SelectedAssay.Quantities.Count - 1;
      var selectedWellIndexes = mainViewModel.PlateViewModel.SelectedWells.Select(well => well.Index).ToList();
      var selectedCountOnX = GetSelectedWellsCountOnX(selectedWellIndexes);
      var selectedCountOnY = GetSelectedWellsCountOnY(selectedWellIndexes);
      // Enabled when the selection is a filled rectangle whose width or height equals that count.
      // If MaxWellColumns were 8, quantities 100, 10, 1, 0 and wells 9-11 plus 17-19 give X 3 and
      // Y 2. Since 3*2 equals the 6 selected wells and the rectangle check passes, the button is
      // enabled.
      if ((selectedCountOnX == quantityCount || selectedCountOnY == quantityCount)
          && selectedCountOnX*selectedCountOnY == selectedWellIndexes.Count 
          && IsSelectionRangeFilled(selectedWellIndexes, selectedCountOnX, selectedCountOnY))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Checks if the selected wells are filled with the min and max wells indicated by the columns and rows,
    /// does not allow range selection with blank holes.
    /// </summary>
    /// <param name="selectedWellIndexes"></param>
    /// <param name="columnCount"></param>
    /// <param name="rowCount"></param>
    /// <returns></returns>
    private static bool IsSelectionRangeFilled(IEnumerable<int> selectedWellIndexes, int columnCount, int rowCount)
    {
      // Avoids a copy only when an array is passed.
      var wellIndexes = selectedWellIndexes as int[] ?? selectedWellIndexes.ToArray();
      // An empty selection is never treated as filled.
      if (!wellIndexes.Any()) return false;
      
      // Scanning starts at the lowest index, the rectangle's first cell, and moves down one plate
      // row at a time by MaxWellColumns.
      var firstWellIndex = wellIndexes.Min();
      for (var row = 0; row < rowCount; row++)
      {
        for(var column = 0; column < columnCount; column++)
        {
          // Any missing cell inside the columnCount by rowCount block fails the check.
          if(!wellIndexes.Contains(firstWellIndex+column)) return false;
        }
        firstWellIndex += PlateLayout.MaxWellColumns;
      }
      return true;
    }

    /// <summary>
    /// Gets the selected wells count on X 
    /// </summary>
    /// <param name="selectedWellIndexes"> </param>
    /// <returns>Count is > 0, if start of the selection is from bottom up, toward left</returns>
    public static int GetSelectedWellsCountOnX(ICollection<int> selectedWellIndexes)
    {
      if (selectedWellIndexes.Count == 0) return 0;
      // Index of the first well of the next row, so the run cannot wrap; with 8 columns and lowest
      // index 9, this is (9/8+1)*8 = 16.
      var rightmostWell = ((selectedWellIndexes.Min()/PlateLayout.MaxWellColumns) + 1) * PlateLayout.MaxWellColumns;

      var wellCount = 0;
      // Counts consecutive selected indexes from the lowest one and stops at the first gap; 9, 10
      // and 11 selected without 12 gives 3.
      for (var wellIndex = selectedWellIndexes.Min(); wellIndex < rightmostWell; wellIndex++)
      {
        if (!selectedWellIndexes.Contains(wellIndex)) break;

        wellCount++;
      }
      return wellCount;
    }

    /// <summary>
    /// Gets the selected wells count on Y 
    /// </summary>
    /// <param name="selectedWellIndexes"> </param>
    /// <returns>Count is > 0, if start of the selection is from left to right, going up</returns>
    public static int GetSelectedWellsCountOnY(ICollection<int> selectedWellIndexes)
    {
      if (selectedWellIndexes.Count == 0) return 0;
      // Index of the same column in the last row, the highest index this column can reach.
      var topMostWell = ((PlateLayout.MaxWellRows - 1) * PlateLayout.MaxWellColumns) + (selectedWellIndexes.Min()%PlateLayout.MaxWellColumns);

      var wellCount = 0;
      // Steps one row at a time from the lowest index until a gap or the last row; with 8 columns,
      // 9 and 17 selected without 25 gives 2.
      for (var wellIndex = selectedWellIndexes.Min(); wellIndex <= topMostWell; wellIndex += PlateLayout.MaxWellColumns)
      {
        if (!selectedWellIndexes.Contains(wellIndex)) break;

        wellCount++;
      }
      return wellCount;
    }
    #endregion

    private void AssayCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // A null SelectedItem leaves SelectedAssay null, which disables the Apply button.
      SelectedAssay = (Assay)standardAssayCombobox.SelectedItem;
      EnableApplyQuantitiesButton(_mainViewModel);
    }
  }
}
