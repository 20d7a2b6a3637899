/*
 * Fallback localization that translates nothing: every key comes back wrapped in brackets, so
 * "Save" shows as "[Save]", and the format arguments are ignored.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CalvaLix.Common.Localization
{
    internal sealed class EmptyLocalizationService : ILocalizationService
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string this[string key] => $"[{key}]";
        public string Get(string key, params object[] args) => $"[{key}]";
        public string CurrentLanguage => "en";
        public IReadOnlyList<LanguageInfo> AvailableLanguages => new[]
        {
            new LanguageInfo("en", "English", "GB")
        };
        /// <summary>
        /// Ignores the request, so CurrentLanguage stays en.
        /// </summary>
        public void SetLanguage(string language) { }
    }
}
