/*
 * Code-behind for a separator control whose only logic is loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls
{
    public partial class ToolbarSeparator : UserControl
    {
        public ToolbarSeparator()
        {
            InitializeComponent();
        }
    }
}
