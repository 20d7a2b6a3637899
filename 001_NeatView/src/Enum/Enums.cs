namespace NeatView.Enum
{
    /// <summary>The look of a button (ButtonExtensions.ButtonType).</summary>
    public enum ButtonType
    {
        Default,
    }

    /// <summary>The colour of a button or menu item; None keeps the style's own.</summary>
    public enum ButtonColor
    {
        None,
    }
}

namespace NeatView
{
    /// <summary>The colours a Badge comes in.</summary>
    public enum BadgeColor
    {
        Green,
        Red,
        Blue,
        Yellow,
        Violet,
        Orange,
        Amber,
        Gray,
        LightGray,
        DarkGray,
    }

    /// <summary>The icon sets a FolderBackground draws from.</summary>
    public enum FolderBackgroundIconSet
    {
        FileManager,
        RssReader,
        SecureNotes,
        ImagePlaceholder,
        Trading,
        Monitoring,
    }

    /// <summary>How ShortcutCaptureBehavior writes a shortcut.</summary>
    public enum ShortcutDisplayFormat
    {
        /// <summary>"Ctrl+Shift+A"</summary>
        Standard,

        /// <summary>"Ctrl+Shift+A", as Standard</summary>
        Compact,

        /// <summary>"Ctrl + A"</summary>
        Spaced,

        /// <summary>"⌃⇧A"</summary>
        Symbolic,
    }
}
