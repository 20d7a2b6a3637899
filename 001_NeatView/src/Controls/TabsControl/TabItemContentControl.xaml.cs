using System.Windows.Controls;

namespace NeatView.Controls.TabsControl;

/// <summary>
/// Interaction logic for TabItemContentControl
/// </summary>
public partial class TabItemContentControl : UserControl
{
    /// <summary>
    /// The markup holds only the dialog overlay, and no logic is added here.
    /// </summary>
    public TabItemContentControl()
    {
        InitializeComponent();
    }
}
