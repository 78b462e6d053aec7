/*
 * Hosts a list box of experiments and re-raises its selection changes as this control's own
 * bubbling routed event, so ancestors can react without reaching into the inner list box. The list
 * box and its selection mode are exposed by forwarding straight to the XAML-named element.
 */
using System.Windows;
using System.Windows.Controls;
using Eco.ViewModel;

namespace Eco.View
{
    public partial class ExperimentExpanderControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor element handle SelectionChanged with a class or
        /// instance handler.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged",
                                                                                       RoutingStrategy.Bubble,
                                                                                       typeof(
                                                                                           SelectionChangedEventHandler),
                                                                                       typeof(
                                                                                           ExperimentExpanderControl));

        public ExperimentExpanderControl()
        {
            InitializeComponent();
        }

        public ListBox ExperimentListBox
        {
            get { return experimentListBox; }
            set { experimentListBox = value; }
        }

        /// <summary>
        /// Reuses the inner list box's event args and only swaps their RoutedEvent, so handlers of
        /// this control's event still see the same AddedItems and RemovedItems.
        /// </summary>
        private void ListboxExperimentSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.RoutedEvent = SelectionChangedEvent;
            RaiseEvent(e);
        }

        // Provide CLR accessors for the event
        public event SelectionChangedEventHandler SelectionChanged
        {
            add
            {
                AddHandler(SelectionChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectionChangedEvent, value);
            }
        }

        /// <summary>
        /// Nothing is stored here; reads and writes go to the inner list box, so they only work
        /// once InitializeComponent has created it.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get
            {
                return experimentListBox.SelectionMode;
            }
            set
            {
                experimentListBox.SelectionMode = value;
            }
        }
    }
}
