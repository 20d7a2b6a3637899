using System.ComponentModel;

namespace NeatView.Misc
{
    /// <summary>
    /// The texts NeatView shows; null for a key it does not know, so NeatLoc uses its own default.
    /// </summary>
    public interface ILocalizationProvider : INotifyPropertyChanged
    {
        string this[string key] { get; }
    }

    /// <summary>
    /// Told by NeatLoc when the language changes.
    /// </summary>
    public interface INeatLocListener
    {
        void OnLanguageChanged();
    }
}
