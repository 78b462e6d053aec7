/*
 * Implements the plate-layout view: it draws one well control per plate position, tracks mouse and
 * header selection of wells, and keeps the assay or marker role pickers in step with that
 * selection. Message handlers registered in the constructor redraw wells, rebuild the view after a
 * study update, or save the plate grid as an image. Choosing an experiment in the combo box points
 * the shared `_plateViewModel` at it and fills `wellPlate.Items`, where an item's position is
 * expected to match its well index. The selection handlers rely on that position-to-index match,
 * and on `_start` as the anchor for range selection. Static commands move keyboard focus between
 * text boxes in list views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Eco.Common;
using Eco.Model;
using Eco.Model.Messages;
using Eco.View.Converters;
using Eco.View.PlateLayoutDialogs;
using Eco.ViewModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using PlateLayoutTemplate;

namespace Eco.View
{
    /// <summary>
    /// PlateLayout
    /// </summary>
    public partial class PlateLayout : UserControl
    {
        /// <summary>
        /// MaxWellColumns 
        /// </summary>
        public static int MaxWellColumns = Eco.Model.Properties.Settings.Default.MaxWellColumns;

        /// <summary>
        /// MaxWellRows 
        /// </summary>
        public static int MaxWellRows = Eco.Model.Properties.Settings.Default.MaxWellRows;

        /// <summary>
        /// Anchor well for Shift-click, drag and row/column range selection; it is reset to null
        /// each time the plate is repopulated.
        /// </summary>
        private WellImageControl _start;
        /// <summary>
        /// Well under the pointer during the latest drag; it is compared with `_start` to select
        /// the rectangle between them.
        /// </summary>
        private WellImageControl _end;
        /// <summary>
        /// Total number of plate positions, fixed at construction from the settings-based row and
        /// column counts; used to wrap and bound selection loops.
        /// </summary>
        private readonly int _maxWells;
        /// <summary>
        /// Plate view model of the current experiment; it stays null until an experiment is chosen,
        /// and `RenderWell` draws nothing while it is null.
        /// </summary>
        private PlateViewModel _plateViewModel;
        /// <summary>
        /// Static, so the lazily created command is shared by every `PlateLayout` instance.
        /// </summary>
        private static ICommand _moveToNextCommand;
        private static ICommand _moveToPrevCommand;

        /// <summary>
        /// Registers for the default messenger's study, image, render and role messages; each
        /// handler reads `DataContext` when it runs, so messages arriving before a `MainViewModel`
        /// is set are ignored.
        /// </summary>
        public PlateLayout()
        {
            InitializeComponent();
            // Computed once here, so later changes to the static row or column counts do not
            // resize selection bounds.
            _maxWells = MaxWellRows * MaxWellColumns;
            Messenger.Default.Register<UpdateStudy>(this, OnUpdateStudy);
            Messenger.Default.Register<RenderPlateLayoutImage>(this, OnRenderImage);
            Messenger.Default.Register<RenderWells>(this, OnRenderAllWells);
            Messenger.Default.Register<RenderAssayRole>(this, OnRenderAssayRole);
            Messenger.Default.Register<RenderMarkerRole>(this, OnRenderMarkerRole);
        }

        /// <summary>
        /// Redraws only the selected wells whose role changed, and only on single-slot layouts:
        /// multiplex plates are skipped entirely, and a well qualifies only when its one slot
        /// carries a role with the message's name.
        /// </summary>
        private void OnRenderAssayRole(RenderAssayRole obj)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;
            if (mainViewModel.PlateViewModel.CurrentSelectedExperiment.PlateLayout.IsMultiplex)
                return;

            foreach (Well well in mainViewModel.PlateViewModel.SelectedWells)
            {
                if (well.WellSlots.Count == 1 && well.WellSlots[0].AssayRole.Name == obj.AssayRole.Name)
                    RenderWell(well);
            }
        }

        /// <summary>
        /// Because `&amp;&amp;` binds tighter than `||`, a well qualifies when it has one slot, or
        /// when the study is genotyping and the well has two slots; in both cases only the first
        /// slot's role name is compared.
        /// </summary>
        private void OnRenderMarkerRole(RenderMarkerRole obj)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;
            if (mainViewModel.PlateViewModel.CurrentSelectedExperiment.PlateLayout.IsMultiplex)
                return;

            foreach (Well well in mainViewModel.PlateViewModel.SelectedWells)
            {
                if (well.WellSlots.Count == 1 || mainViewModel.Study.IsGenotyping && well.WellSlots.Count == 2)
                {
                    if (well.WellSlots[0].AssayRole.Name == obj.AssayRole.Name)
                        RenderWell(well);
                }
            }
        }

        /// <summary>
        /// `RenderMode.All` redraws every well of the current plate; any other mode redraws just
        /// the selected wells.
        /// </summary>
        private void OnRenderAllWells(RenderWells obj)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;

            IList<Well> wells = obj.Mode == RenderMode.All
                ? mainViewModel.PlateViewModel.Wells
                : mainViewModel.PlateViewModel.SelectedWells;
            foreach (Well well in wells)
                RenderWell(well);
        }

        /// <summary>
        /// Captures `plateGrid` at 96 dpi and writes it with an encoder chosen from the lower-cased
        /// extension. Only ".gif", ".png" and ".jpg" are handled; any other extension, ".jpeg"
        /// included, returns without creating a file. `File.Create` overwrites an existing file at
        /// the path.
        /// </summary>
        private void OnRenderImage(RenderPlateLayoutImage msg)
        {
            RenderTargetBitmap bitmap = CaptureScreen(plateGrid, 96d, 96d);
            string outputPath = msg.OutputPath;
            string extension = Path.GetExtension(outputPath).ToLower();

            BitmapEncoder encoder;
            if (extension == ".gif")
                encoder = new GifBitmapEncoder();
            else if (extension == ".png")
                encoder = new PngBitmapEncoder();
            else if (extension == ".jpg")
                encoder = new JpegBitmapEncoder();
            else
                return;

            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (Stream stream = File.Create(outputPath))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Renders a visual into a bitmap by painting it through a `VisualBrush` on a rectangle at
        /// the origin, which drops any offset of its descendant bounds. The size scales by dpi/96
        /// and adds 15 pixels of margin: bounds 400×300 at 96 dpi give a 415×315 bitmap. A null
        /// target yields null.
        /// </summary>
        private static RenderTargetBitmap CaptureScreen(Visual target, double dpiX, double dpiY)
        {
            if (target == null)
                return null;

            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            var bitmap = new RenderTargetBitmap((int)(bounds.Width * dpiX / 96d) + 15,
                                                (int)(bounds.Height * dpiY / 96d) + 15,
                                                dpiX, dpiY, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();
            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                var brush = new VisualBrush(target);
                context.DrawRectangle(brush, null, new Rect(new Point(), bounds.Size));
            }
            bitmap.Render(drawingVisual);
            return bitmap;
        }

        /// <summary>
        /// Rebuilds the view for a new or changed study in a fixed order: master-plate checkbox
        /// visibility, experiment selection, which may fire the selection handler and redraw the
        /// plate, resetting child controls, replacing the study's assay roles with the defaults for
        /// its control types, and finally binding the assay list.
        /// </summary>
        private void OnUpdateStudy(UpdateStudy obj)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;

            // The master-plate checkbox shows for multi-experiment studies or ones that already
            // have a master plate, but never for genotyping studies.
            if ((mainViewModel.Study.IsMultiExperimentStudy || mainViewModel.Study.IsMasterPlateExist())
                && !mainViewModel.Study.IsGenotyping)
                masterPlateCheckBox.Visibility = Visibility.Visible;
            else
                masterPlateCheckBox.Visibility = Visibility.Collapsed;

            InitializeExperimentSelection();
            InitializePlateLayoutControls(mainViewModel);
            mainViewModel.Study.AssayRoles = new ObservableCollection<AssayRole>(
                mainViewModel.Study.GetDefaultAssayRoles(mainViewModel.Study.ControlTypes));
            UpdateAssayListBaseOnStudyType(mainViewModel);
        }

        /// <summary>
        /// Resets the assay, sample and standard controls, then shows the standards expander and
        /// gives grid row 3 a star height only when the study view model reports standard
        /// capability; otherwise the expander collapses and the row shrinks to its content. Row 3
        /// matches `GetRowIndex` for "standardExpander".
        /// </summary>
        private void InitializePlateLayoutControls(MainViewModel mainViewModel)
        {
            assayCtrl.Init();
            sampleCtrl.Init();
            standardCtrl.Init();

            if (mainViewModel.StudyViewModel.HasStandardCapability)
            {
                standardExpander.Visibility = Visibility.Visible;
                plateSetupGrid.RowDefinitions[3].Height = new GridLength(1d, GridUnitType.Star);
                return;
            }
            standardExpander.Visibility = Visibility.Collapsed;
            plateSetupGrid.RowDefinitions[3].Height = GridLength.Auto;
        }

        /// <summary>
        /// With experiments present but none selected, selecting index 0 fires
        /// `ExperimentComboboxSelectionChanged`, which draws the plate. With a selection already
        /// present it re-fires the handler through `RefreshSelectionState`. With no experiments the
        /// plate is cleared and hidden.
        /// </summary>
        public void InitializeExperimentSelection()
        {
            if (experimentCombobox.Items.Count > 0)
            {
                if (experimentCombobox.SelectedIndex == -1)
                {
                    experimentCombobox.SelectedIndex = 0;
                    return;
                }
                RefreshSelectionState();
                return;
            }
            ClearWellPlate();
        }

        /// <summary>
        /// With a single experiment there is no other index to toggle to, so the handler is not
        /// re-run and the plate is not redrawn here.
        /// </summary>
        private void RefreshSelectionState()
        {
            if (experimentCombobox.Items.Count <= 1)
                return;

            // Toggle the selection away and back so the selection handler runs again.
            int selectedIndex = experimentCombobox.SelectedIndex;
            experimentCombobox.SelectedIndex = experimentCombobox.SelectedIndex > 0 ? 0 : 1;
            experimentCombobox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// A selection with no added item, such as the combo box being emptied, clears the plate.
        /// Either way, the standards control then re-evaluates its apply-quantities button against
        /// the new state.
        /// </summary>
        private void ExperimentComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;

            if (e.AddedItems.Count > 0)
            {
                var experiment = e.AddedItems[0] as Experiment;
                UpdateWellPlate(experiment);
            }
            else
            {
                ClearWellPlate();
            }
            StandardsSetupCtrl.EnableApplyQuantitiesButton(mainViewModel);
        }

        /// <summary>
        /// Makes the experiment current in the plate view model before anything is drawn, binds the
        /// master-plate checkbox to it and enables the checkbox only if the experiment can be a
        /// master plate, then caches the plate view model and repopulates every well.
        /// </summary>
        public void UpdateWellPlate(Experiment experiment)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;

            mainViewModel.PlateViewModel.CurrentSelectedExperiment = experiment;
            masterPlateCheckBox.IsEnabled = experiment.CanBeMasterPlate();
            masterPlateCheckBox.DataContext = experiment;
            _plateViewModel = mainViewModel.PlateViewModel;
            PopulateWellPlate();
        }

        /// <summary>
        /// Removing all well items and hiding the view box leaves `_plateViewModel` and the anchors
        /// untouched.
        /// </summary>
        private void ClearWellPlate()
        {
            wellPlate.Items.Clear();
            viewBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Places an empty `WellImage` with no data context and a fully transparent watermark at
        /// the given 1-based row and column. It replaces the item at the matching list position, or
        /// appends if the list is shorter.
        /// </summary>
        private void ClearWell(int row, int col)
        {
            var wellImage = new WellImage();
            wellImage.watermark.Opacity = 0d;
            wellImage.DataContext = null;

            int index = (row - 1) * MaxWellColumns + col - 1;
            if (index < wellPlate.Items.Count)
            {
                wellPlate.Items.RemoveAt(index);
                wellPlate.Items.Insert(index, wellImage);
            }
            else
            {
                wellPlate.Items.Add(wellImage);
            }
            Grid.SetRow(wellImage, row);
            Grid.SetColumn(wellImage, col);
        }

        /// <summary>
        /// Visible only once a plate view model exists; clearing both anchors stops a stale well
        /// from an earlier experiment seeding a Shift or drag selection.
        /// </summary>
        private void PopulateWellPlate()
        {
            if (_plateViewModel != null)
            {
                viewBox.Visibility = Visibility.Visible;
                _start = _end = null;
                foreach (Well well in _plateViewModel.Wells)
                    RenderWell(well);
            }
        }

        /// <summary>
        /// Converts the zero-based well index into 1-based grid coordinates: with 12 columns, index
        /// 13 gives row 2, column 2, and the list position `(2-1)*12+2-1` is 13 again. Multiplex
        /// layouts use the multi-slot image unless the experiment is genotyping, which always uses
        /// the single image.
        /// </summary>
        public void RenderWell(Well well)
        {
            int row = well.Index / MaxWellColumns + 1;
            int col = well.Index % MaxWellColumns + 1;

            if (_plateViewModel != null && _plateViewModel.CurrentSelectedExperiment != null)
            {
                if (_plateViewModel.CurrentSelectedExperiment.PlateLayout.IsMultiplex
                    && _plateViewModel.CurrentSelectedExperiment.Type != ExperimentType.Genotyping)
                {
                    RenderMultiplexWell(well, row, col);
                    return;
                }
                RenderSingleplexWell(well, row, col);
            }
        }

        /// <summary>
        /// The watermark's opacity is bound two-way to the well's `IsPlateControl` through
        /// `WatermarkConverter`, unless the new image already carries a binding there.
        /// </summary>
        private void RenderSingleplexWell(Well well, int row, int col)
        {
            var wellImage = new WellImage(well);
            DependencyProperty opacityProperty = UIElement.OpacityProperty;
            if (!BindingOperations.IsDataBound(wellImage.watermark, opacityProperty))
            {
                var binding = new Binding
                {
                    Source = well,
                    Path = new PropertyPath("IsPlateControl"),
                    Mode = BindingMode.TwoWay,
                    Converter = new WatermarkConverter()
                };
                BindingOperations.SetBinding(wellImage.watermark, opacityProperty, binding);
            }
            Grid.SetRow(wellImage, row);
            Grid.SetColumn(wellImage, col);

            // Positions already present are replaced in place. A position past the end is
            // appended, so item order equals well index only while wells arrive in ascending index
            // order on a shorter list.
            int index = (row - 1) * MaxWellColumns + col - 1;
            if (index < wellPlate.Items.Count)
            {
                wellPlate.Items.RemoveAt(index);
                wellPlate.Items.Insert(index, wellImage);
                return;
            }
            wellPlate.Items.Add(wellImage);
        }

        /// <summary>
        /// Same placement and watermark binding as the singleplex path, but the image is a
        /// `WellImage2` whose list box gets one slot image per well slot, in `SortedWellSlots`
        /// order.
        /// </summary>
        private void RenderMultiplexWell(Well well, int row, int col)
        {
            var wellImage = new WellImage2(well);
            DependencyProperty opacityProperty = UIElement.OpacityProperty;
            if (!BindingOperations.IsDataBound(wellImage.watermark, opacityProperty))
            {
                var binding = new Binding
                {
                    Source = well,
                    Path = new PropertyPath("IsPlateControl"),
                    Mode = BindingMode.TwoWay,
                    Converter = new WatermarkConverter()
                };
                BindingOperations.SetBinding(wellImage.watermark, opacityProperty, binding);
            }
            foreach (WellSlot wellSlot in well.SortedWellSlots)
                wellImage.listBox.Items.Add(new WellSlotImage(wellSlot));

            Grid.SetRow(wellImage, row);
            Grid.SetColumn(wellImage, col);

            int index = (row - 1) * MaxWellColumns + col - 1;
            if (index < wellPlate.Items.Count)
            {
                wellPlate.Items.RemoveAt(index);
                wellPlate.Items.Insert(index, wellImage);
                return;
            }
            wellPlate.Items.Add(wellImage);
        }

        /// <summary>
        /// Builds the right-click menu from study type and well state. `singleWell` false switches
        /// headers to "Selected Wells" and passes a null command parameter instead of the well. The
        /// result is null when no item applies, so the caller opens nothing; it is also null when
        /// `DataContext` is not a `MainViewModel`.
        /// </summary>
        private ContextMenu CreateContextMenu(Well well, bool singleWell)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return null;

            var contextMenu = new ContextMenu();

            // Plate-control assignment and reset are offered only in non-genotyping multi-experiment studies.
            if (mainViewModel.Study.IsMultiExperimentStudy && !mainViewModel.Study.IsGenotyping)
            {
                contextMenu.Items.Add(new MenuItem
                {
                    Header = "Assign as Plate Control",
                    Command = ViewCommands.SetPlateControlCmd,
                    CommandParameter = well
                });
                contextMenu.Items.Add(new MenuItem
                {
                    Header = "Reset Plate Control",
                    Command = ViewCommands.ResetPlateControlCmd,
                    CommandParameter = well
                });
            }

            // In HRM studies a well that allows a reference gets one toggle item; both states use
            // the same command, and only the header reflects whether the well is already a
            // reference.
            if (mainViewModel.Study.IsHrm && well.IsReferenceAllowed)
            {
                contextMenu.Items.Add(well.IsReference
                    ? new MenuItem
                    {
                        Header = string.Format("Clear Reference from well ({0})", well.Name),
                        Command = ViewCommands.SetWellReferenceCmd,
                        CommandParameter = well
                    }
                    : new MenuItem
                    {
                        Header = string.Format("Set well ({0}) as Reference", well.Name),
                        Command = ViewCommands.SetWellReferenceCmd,
                        CommandParameter = well
                    });
            }

            // Empty wells get no include, exclude or clear items. The include/exclude choice
            // follows the clicked well's own `Excluded` flag, even when the menu acts on the whole
            // selection.
            if (!well.IsEmpty)
            {
                contextMenu.Items.Add(well.Excluded
                    ? new MenuItem
                    {
                        Header = singleWell ? "Include " + well.Name : "Include Selected Wells",
                        Command = ViewCommands.IncludeWellsCmd,
                        CommandParameter = singleWell ? well : null
                    }
                    : new MenuItem
                    {
                        Header = singleWell ? "Exclude " + well.Name : "Exclude Selected Wells",
                        Command = ViewCommands.ExcludeWellsCmd,
                        CommandParameter = singleWell ? well : null
                    });
                contextMenu.Items.Add(new MenuItem
                {
                    Header = singleWell ? "Clear " + well.Name : "Clear Selected Wells",
                    Command = ViewCommands.ClearWellsCmd,
                    CommandParameter = singleWell ? well : null
                });
            }

            return contextMenu.Items.Count != 0 ? contextMenu : null;
        }

        /// <summary>
        /// Only clicks whose original source is a `Grid` directly inside a `WellImageControl`
        /// count. With no modifier, the click clears every selection and then toggles the clicked
        /// well, which leaves it selected and makes it the anchor. Shift selects the rectangle from
        /// the anchor, seeding the anchor with this well if none exists. Control toggles the well
        /// and moves the anchor; other modifier combinations do nothing.
        /// </summary>
        private void WellPlateMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == null)
                return;
            if (!(e.OriginalSource is Grid))
                return;

            var wellControl = ((Grid)e.OriginalSource).Parent as WellImageControl;
            if (wellControl == null)
                return;

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                foreach (WellImageControl item in wellPlate.Items)
                    item.IsSelected = false;
                _start = wellControl;
                _start.IsSelected = !_start.IsSelected;
                return;
            }
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (_start == null)
                    _start = wellControl;
                SelectAllWellsBetween(_start, wellControl, true);
                return;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                _start = wellControl;
                _start.IsSelected = !_start.IsSelected;
            }
        }

        /// <summary>
        /// Once the button is released, the role combo boxes are synced to the final selection:
        /// marker roles for genotyping studies, assay roles otherwise. The standards apply button
        /// is then refreshed.
        /// </summary>
        private void WellPlateMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;
            if (e.OriginalSource == null)
                return;
            if (!(e.OriginalSource is Grid))
                return;

            var wellControl = ((Grid)e.OriginalSource).Parent as WellImageControl;
            if (wellControl == null)
                return;

            if (mainViewModel.Study.IsGenotyping)
                UpdateMarkerRoleComboBoxSelection(mainViewModel);
            else
                UpdateAssayRoleComboBoxSelection(mainViewModel);
            StandardsSetupCtrl.EnableApplyQuantitiesButton(mainViewModel);
        }

        /// <summary>
        /// Order matters: the selected markers get their roles first, and the returned set then
        /// decides which of the study's markers are blanked.
        /// </summary>
        public static void UpdateMarkerRoleComboBoxSelection(MainViewModel mainViewModel)
        {
            IEnumerable<Marker> selectedMarkers = UpdateSelectedMarkerRoleComboBoxex(mainViewModel);
            BlankOutRemainingMarkerRoleComboBoxes(mainViewModel, selectedMarkers);
        }

        /// <summary>
        /// Gathers every slot of the selected wells and the distinct markers they use. For each
        /// marker, it collects the distinct roles of slots whose marker name matches. The returned
        /// sequence is a deferred LINQ query, so each enumeration by the caller re-reads the
        /// current selection.
        /// </summary>
        private static IEnumerable<Marker> UpdateSelectedMarkerRoleComboBoxex(MainViewModel mainViewModel)
        {
            IEnumerable<WellSlot> wellSlots = mainViewModel.PlateViewModel.SelectedWells.SelectMany(well => well.WellSlots);
            IEnumerable<Marker> markers = wellSlots.Select(item => item.Assay.Marker).Distinct();

            foreach (Marker marker in markers)
            {
                Marker currentMarker = marker;
                IEnumerable<AssayRole> roles = wellSlots
                    .Where(item => item.Assay.Marker.Name == currentMarker.Name)
                    .Select(item => item.AssayRole)
                    .Distinct();

                // A marker shows a role only when all its selected slots share one; if they carry
                // differing roles, or none, the marker ends with a null role.
                if (roles.Count() > 1)
                {
                    AssayRole role = roles.FirstOrDefault();
                    if (roles.Any(assayRole => role != null || role != assayRole))
                    {
                        marker.AssayRole = AssayRole.UnknownRole;
                        marker.AssayRole = null;
                    }
                }
                else if (roles.Count() == 1)
                {
                    marker.AssayRole = roles.FirstOrDefault();
                }
                else
                {
                    marker.AssayRole = null;
                }
            }
            return markers;
        }

        /// <summary>
        /// Every study marker that is not used by the selected wells has its role cleared, so its
        /// combo box shows nothing.
        /// </summary>
        private static void BlankOutRemainingMarkerRoleComboBoxes(MainViewModel mainViewModel, IEnumerable<Marker> selectedMarkers)
        {
            IEnumerable<Marker> remaining = mainViewModel.Study.Markers.Where(assay => !selectedMarkers.Contains(assay));
            foreach (Marker marker in remaining)
                marker.AssayRole = null;
        }

        /// <summary>
        /// Assay-based counterpart of `UpdateMarkerRoleComboBoxSelection`: the selected assays are
        /// set first, then all other study assays are blanked.
        /// </summary>
        public static void UpdateAssayRoleComboBoxSelection(MainViewModel mainViewModel)
        {
            IEnumerable<Assay> selectedAssays = UpdateSelectedAssayRoleComboBoxex(mainViewModel);
            BlankOutRemainingAssayRoleComboBoxes(mainViewModel, selectedAssays);
        }

        /// <summary>
        /// Same reduction as for markers, but grouped by assay name: one shared role is shown,
        /// while mixed roles or no role leave `AssayRole` null. The result is also a deferred query
        /// that is re-evaluated by the caller.
        /// </summary>
        private static IEnumerable<Assay> UpdateSelectedAssayRoleComboBoxex(MainViewModel mainViewModel)
        {
            IEnumerable<WellSlot> wellSlots = mainViewModel.PlateViewModel.SelectedWells.SelectMany(well => well.WellSlots);
            IEnumerable<Assay> assays = wellSlots.Select(item => item.Assay).Distinct();

            foreach (Assay assay in assays)
            {
                Assay currentAssay = assay;
                IEnumerable<AssayRole> roles = wellSlots
                    .Where(item => item.Assay.Name == currentAssay.Name)
                    .Select(item => item.AssayRole)
                    .Distinct();

                if (roles.Count() > 1)
                {
                    AssayRole role = roles.FirstOrDefault();
                    if (roles.Any(assayRole => role != null || role != assayRole))
                    {
                        assay.AssayRole = AssayRole.UnknownRole;
                        assay.AssayRole = null;
                    }
                }
                else if (roles.Count() == 1)
                {
                    assay.AssayRole = roles.FirstOrDefault();
                }
                else
                {
                    assay.AssayRole = null;
                }
            }
            return assays;
        }

        private static void BlankOutRemainingAssayRoleComboBoxes(MainViewModel mainViewModel, IEnumerable<Assay> selectedAssays)
        {
            IEnumerable<Assay> remaining = mainViewModel.Study.Assays.Where(assay => !selectedAssays.Contains(assay));
            foreach (Assay assay in remaining)
                assay.AssayRole = null;
        }

        /// <summary>
        /// Prefers the control's position in `wellPlate.Items`. If the control is not in the list,
        /// it falls back to the index of its bound well, and returns -1 when neither is available.
        /// </summary>
        private int GetWellIndex(WellImageControl well)
        {
            int index = wellPlate.Items.IndexOf(well);
            if (index == -1 && well._well != null)
                index = well._well.Index;
            return index;
        }

        /// <summary>
        /// Selects the rectangle spanned by two wells. The smaller and larger indices are taken,
        /// and when the first lies in a later column than the last, both are widened by the column
        /// gap. With 12 columns, indices 5 (column 5) and 14 (column 2) give an offset of 3, so
        /// indices 2..17 are scanned and columns 2..5 of rows 0 and 1 are selected.
        /// </summary>
        private void SelectAllWellsBetween(WellImageControl well1, WellImageControl well2, bool cleanCurrentSelection)
        {
            int first = Math.Min(GetWellIndex(well1), GetWellIndex(well2)) % _maxWells;
            int last = Math.Max(GetWellIndex(well1), GetWellIndex(well2)) % _maxWells;
            // C# `%` keeps the sign, so a -1 index stays -1 after the modulo and the range is
            // abandoned.
            if (first == -1 || last == -1)
                return;

            if (first % MaxWellColumns - last % MaxWellColumns > 0)
            {
                int offset = Math.Abs(first % MaxWellColumns - last % MaxWellColumns);
                first -= offset;
                last += offset;
            }

            if (cleanCurrentSelection)
            {
                foreach (WellImageControl item in wellPlate.Items)
                    item.IsSelected = false;
            }

            // The `_maxWells` bound stops widening from running past the plate; the column test
            // restricts the scan to the rectangle's columns.
            for (int index = first; index <= last && index < _maxWells; index++)
            {
                if (index % MaxWellColumns >= first % MaxWellColumns && index % MaxWellColumns <= last % MaxWellColumns)
                    ((WellImageControl)wellPlate.Items[index]).IsSelected = true;
            }
        }

        /// <summary>
        /// Drag selection while the left button is held. Without modifiers each move replaces the
        /// selection with the rectangle from the anchor to the well under the pointer; with any
        /// modifier the rectangle is added to the existing selection. A drag that starts before any
        /// anchor exists selects nothing.
        /// </summary>
        private void WellPlateMouseMove(object sender, MouseEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (e.OriginalSource == null)
                return;
            if (!(e.OriginalSource is Grid))
                return;

            _end = ((Grid)e.OriginalSource).Parent as WellImageControl;
            if (_end == null)
                return;
            if (_start == null)
                return;

            SelectAllWellsBetween(_start, _end, Keyboard.Modifiers == ModifierKeys.None);
            StandardsSetupCtrl.EnableApplyQuantitiesButton(mainViewModel);
        }

        /// <summary>
        /// Handles clicks on row and column header text blocks. If no anchor is set, the first well
        /// becomes the anchor, so Shift ranges on headers always have a starting point.
        /// </summary>
        private void RowColSelectionChange(object sender, MouseEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;
            if (e.OriginalSource == null)
                return;

            var header = e.OriginalSource as TextBlock;
            if (header == null)
                return;
            if (wellPlate.Items.Count == 0)
                return;

            if (_start == null)
                _start = wellPlate.Items[0] as WellImageControl;

            // The corner header (tag "0") selects the whole plate; others carry a row letter or column digit.
            int headerChar = header.Tag.ToString().CompareTo("0") != 0 ? header.Text.ToCharArray()[0] : 0;
            // Row headers are tested with a strict `<` against 'A' plus the row count, so valid
            // row letters run from 'A' to the letter for the last row.
            int lastRowChar = MaxWellRows + 'A';
            int lastColumnChar = MaxWellColumns + '0';

            if (headerChar == 0)
            {
                foreach (WellImageControl item in wellPlate.Items)
                    item.IsSelected = true;
            }
            else if (headerChar >= '1' && headerChar <= lastColumnChar)
            {
                // The column index is the header's first character minus '1'. The chosen column is
                // always selected. With no modifier, every other column is cleared. With Shift,
                // the columns between the anchor's column and the chosen one are added. Other
                // modifiers leave the remaining wells as they were.
                int column = headerChar - '1';
                int startColumn = wellPlate.Items.IndexOf(_start) % MaxWellColumns;
                int maxColumn = Math.Max(column, startColumn);
                int minColumn = Math.Min(column, startColumn);
                for (int index = 0; index < _maxWells; index++)
                {
                    int currentColumn = index % MaxWellColumns;
                    if (currentColumn == column)
                        ((WellImageControl)wellPlate.Items[index]).IsSelected = true;
                    else if (Keyboard.Modifiers == ModifierKeys.None)
                        ((WellImageControl)wellPlate.Items[index]).IsSelected = false;
                    else if (Keyboard.Modifiers == ModifierKeys.Shift && currentColumn >= minColumn && currentColumn <= maxColumn)
                        ((WellImageControl)wellPlate.Items[index]).IsSelected = true;
                }
            }
            else if (headerChar >= 'A' && headerChar < lastRowChar)
            {
                // Row counterpart: the row index is the letter minus 'A' and the anchor's row
                // comes from its list position divided by the column count. Shift extends the
                // selection across the rows in between, and no modifier clears every other row.
                int row = headerChar - 'A';
                int startRow = wellPlate.Items.IndexOf(_start) / MaxWellColumns;
                int maxRow = Math.Max(row, startRow);
                int minRow = Math.Min(row, startRow);
                for (int index = 0; index < _maxWells; index++)
                {
                    int currentRow = index / MaxWellColumns;
                    if (currentRow == row)
                        ((WellImageControl)wellPlate.Items[index]).IsSelected = true;
                    else if (Keyboard.Modifiers == ModifierKeys.None)
                        ((WellImageControl)wellPlate.Items[index]).IsSelected = false;
                    else if (Keyboard.Modifiers == ModifierKeys.Shift && currentRow >= minRow && currentRow <= maxRow)
                        ((WellImageControl)wellPlate.Items[index]).IsSelected = true;
                }
            }

            if (mainViewModel.Study.IsGenotyping)
                UpdateMarkerRoleComboBoxSelection(mainViewModel);
            else
                UpdateAssayRoleComboBoxSelection(mainViewModel);
            StandardsSetupCtrl.EnableApplyQuantitiesButton(mainViewModel);
        }

        /// <summary>
        /// Opens a menu for the clicked well. It acts on the whole selection only when that well is
        /// part of a selection of more than one; right-clicking an unselected well while others are
        /// selected gives a single-well menu. Reads `_plateViewModel`, which is set once an
        /// experiment has been chosen.
        /// </summary>
        private void WellPlateMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == null)
                return;
            if (!(e.OriginalSource is Grid))
                return;

            var wellControl = ((Grid)e.OriginalSource).Parent as WellImageControl;
            if (wellControl == null)
                return;

            if (wellControl._well != null)
            {
                Well well = wellControl._well;
                bool multipleSelected = _plateViewModel.SelectedWells.Contains(well) && _plateViewModel.SelectedWells.Count > 1;
                ContextMenu contextMenu = CreateContextMenu(well, !multipleSelected);
                if (contextMenu != null)
                {
                    contextMenu.PlacementTarget = wellControl;
                    contextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Runs before the checkbox toggles itself. It flips the current experiment's master-plate
        /// state in the study, unassigns every plate control, and flags experiments left without
        /// one. Marking the event handled stops the checkbox from toggling on its own, so its state
        /// comes only from the bound experiment.
        /// </summary>
        private void MasterPlateCheckBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null)
                return;

            Experiment experiment = mainViewModel.PlateViewModel.CurrentSelectedExperiment;
            mainViewModel.Study.SetMasterPlate(experiment, !experiment.PlateLayout.IsMasterPlate);
            mainViewModel.Study.UnassignAllPlateControl();
            mainViewModel.Study.FlagNoPlateControlExperiments();
            e.Handled = true;
        }

        /// <summary>
        /// Created on first access and cached in the static field, so bindings in every instance
        /// share one `RelayCommand`.
        /// </summary>
        public static ICommand MoveToNextCommand
        {
            get
            {
                return _moveToNextCommand ?? (_moveToNextCommand = new RelayCommand<ListViewItem>(MoveToNext));
            }
        }

        /// <summary>
        /// Finds the current row's container in its parent `ListView` and moves focus to the text
        /// box in the next row, selecting its text. The last row wraps to the first, and the loop
        /// stops when the target row has no text box.
        /// </summary>
        private static void MoveToNext(ListViewItem currentItem)
        {
            if (currentItem == null)
                return;

            var listView = VisualUtility.FindVisualParent<ListView>(currentItem);
            if (listView == null)
                return;

            for (int index = 0; index < listView.Items.Count; index++)
            {
                var item = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(index);
                if (item == currentItem)
                {
                    ListViewItem nextItem = index + 1 < listView.Items.Count
                        ? (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(index + 1)
                        : (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(0);
                    listView.ScrollIntoView(nextItem);
                    var textBox = VisualUtility.GetVisualChild<TextBox>(nextItem);
                    if (textBox == null)
                        break;
                    textBox.Focus();
                    textBox.SelectAll();
                    return;
                }
            }
        }

        /// <summary>
        /// Lazily created and shared, like `MoveToNextCommand`.
        /// </summary>
        public static ICommand MoveToPrevCommand
        {
            get
            {
                return _moveToPrevCommand ?? (_moveToPrevCommand = new RelayCommand<ListViewItem>(MoveToPrev));
            }
        }

        /// <summary>
        /// Mirror of `MoveToNext`: focuses the previous row's text box, wrapping from the first row
        /// to the last.
        /// </summary>
        private static void MoveToPrev(ListViewItem currentItem)
        {
            if (currentItem == null)
                return;

            var listView = VisualUtility.FindVisualParent<ListView>(currentItem);
            if (listView == null)
                return;

            for (int index = 0; index < listView.Items.Count; index++)
            {
                var item = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(index);
                if (item == currentItem)
                {
                    ListViewItem prevItem = index - 1 >= 0
                        ? (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(index - 1)
                        : (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(listView.Items.Count - 1);
                    listView.ScrollIntoView(prevItem);
                    var textBox = VisualUtility.GetVisualChild<TextBox>(prevItem);
                    if (textBox == null)
                        break;
                    textBox.Focus();
                    textBox.SelectAll();
                    return;
                }
            }
        }

        /// <summary>
        /// A collapsed expander's grid row shrinks to its content, so the expanded sections share
        /// the remaining height.
        /// </summary>
        private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
        {
            int rowIndex = GetRowIndex(sender as Expander);
            plateSetupGrid.RowDefinitions[rowIndex].Height = GridLength.Auto;
        }

        /// <summary>
        /// An expanded expander's row takes a star share, splitting the free space with the other
        /// expanded rows.
        /// </summary>
        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            int rowIndex = GetRowIndex(sender as Expander);
            plateSetupGrid.RowDefinitions[rowIndex].Height = new GridLength(1d, GridUnitType.Star);
        }

        /// <summary>
        /// Maps expander names to rows of `plateSetupGrid`: assay to 1, sample to 2, standard to 3.
        /// A null or unknown expander falls back to row 1.
        /// </summary>
        private int GetRowIndex(Expander expander)
        {
            int rowIndex = 1;
            if (expander == null)
                return rowIndex;

            switch (expander.Name)
            {
                case "assayExpander":
                    rowIndex = 1;
                    break;
                case "sampleExpander":
                    rowIndex = 2;
                    break;
                case "standardExpander":
                    rowIndex = 3;
                    break;
            }
            return rowIndex;
        }

        /// <summary>
        /// Genotyping studies list their markers in the assay control; all other study types list
        /// their assays. This pairs with the marker and assay role syncing above.
        /// </summary>
        public void UpdateAssayListBaseOnStudyType(MainViewModel mainViewModel)
        {
            ListView assayList = assayCtrl.assayList;
            IEnumerable items;
            if (!mainViewModel.Study.IsGenotyping)
                items = mainViewModel.Study.Assays;
            else
                items = mainViewModel.Study.Markers;
            assayList.ItemsSource = items;
        }
    }
}
