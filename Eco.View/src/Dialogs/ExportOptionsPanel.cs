/*
 * Builds a user control whose layout and named checkboxes are loaded from markup.
 */
using System.Windows.Controls;

namespace Eco.View.Dialogs
{
    public partial class ExportOptionsPanel : UserControl
    {
        public ExportOptionsPanel()
        {
            InitializeComponent();
        }
    }
}
