using System.Windows.Controls;

namespace NeatView.Controls.TabsControl;

/// <summary>
/// Interaction logic for TabItemContentControl
/// </summary>
public partial class TabItemContentControl : UserControl, NeatView.Misc.ITabOverlay
{
    /// <summary>Dialogs of the tab's content open in its main pane.</summary>
    public SubDialogOverlay Overlay => DialogOverlay.MainOverlay;

    /// <summary>
    /// The markup holds only the dialog overlay, and no logic is added here.
    /// </summary>
    public TabItemContentControl()
    {
        InitializeComponent();
    }
}
