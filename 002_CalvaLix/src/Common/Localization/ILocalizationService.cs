/*
 * Contract for translated texts by key, with formatted Get and a way to switch among the available
 * languages; PropertyChanged reports changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CalvaLix.Common.Localization
{
    public interface ILocalizationService : INotifyPropertyChanged
    {
        string this[string key] { get; }

        string Get(string key, params object[] args);

        string CurrentLanguage { get; }

        IReadOnlyList<LanguageInfo> AvailableLanguages { get; }

        void SetLanguage(string language);
    }
}
