using System.Windows.Controls;

namespace NeatView.Controls.TabsControl
{
    /// <summary>The tabs of a TabbedWindow; each tab's content is a TabItemContentControl.</summary>
    public class ChromeTabControl : TabControl
    {
    }
}
