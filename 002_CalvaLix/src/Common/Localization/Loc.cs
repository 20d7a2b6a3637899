/*
 * A static front that keeps one fixed proxy object as Loc.Current and lets the real localization
 * service behind it be replaced at any time. Set swaps the proxy's inner service. The proxy moves
 * its PropertyChanged hook to the new service and raises change notifications, so bindings made
 * once against Loc.Current refresh instead of going stale. Get and GetUpper read text through that
 * proxy.
 */
using System.ComponentModel;

namespace CalvaLix.Common.Localization
{
    public static partial class Loc
    {
        /// <summary>
        /// Assigned once and never replaced. Set can cast Current back to the proxy type only
        /// because this field always holds the proxy.
        /// </summary>
        private static readonly ILocalizationService _current = new ImmutableLocalizationProxy();

        // Stable XAML binding anchor; the inner service is swapped via Set()
        public static ILocalizationService Current
        {
            get { return _current; }
        }

        public static void Set(ILocalizationService service)
        {
            ((ImmutableLocalizationProxy)Current).Inner = service;
        }

        public static string Get(string key)
        {
            return Current[key];
        }

        public static string Get(string key, params object[] args)
        {
            return Current.Get(key, args);
        }

        public static string GetUpper(string key)
        {
            var value = Get(key);
            if (string.IsNullOrEmpty(value))
                return value;
            if ((Current.CurrentLanguage ?? "en").StartsWith("cs", System.StringComparison.OrdinalIgnoreCase))
                value = value.Replace("st\u00fd", "\u00a0STY");
            return value.ToUpper();
        }

        private sealed partial class ImmutableLocalizationProxy : ILocalizationService
        {
            /// <summary>
            /// Starts as an empty service, so the forwarding members below never see a null inner
            /// service, even before Set is called.
            /// </summary>
            private ILocalizationService _inner = new EmptyLocalizationService();

            public ILocalizationService Inner
            {
                get { return _inner; }
                set
                {
                    // Unhooks the old service first; without this, the replaced service would
                    // still raise events through the proxy.
                    if (_inner != null)
                        _inner.PropertyChanged -= OnInnerChanged;
                    // A null argument becomes an empty service, which keeps _inner non-null.
                    _inner = value ?? new EmptyLocalizationService();
                    _inner.PropertyChanged += OnInnerChanged;
                    if (PropertyChanged != null)
                    {
                        // "Item[]" is the property name that tells WPF to re-read every indexer
                        // binding, so all {Loc} texts refresh at once.
                        PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(AvailableLanguages)));
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public string this[string key] { get { return _inner[key]; } }
            public string Get(string key, params object[] args) { return _inner.Get(key, args); }
            public string CurrentLanguage { get { return _inner.CurrentLanguage; } }
            public System.Collections.Generic.IReadOnlyList<LanguageInfo> AvailableLanguages { get { return _inner.AvailableLanguages; } }
            public void SetLanguage(string code) { _inner.SetLanguage(code); }

            // The inner service's changes reach bindings made against the proxy.
            private void OnInnerChanged(object sender, PropertyChangedEventArgs e)
            {
                PropertyChanged?.Invoke(this, e);
            }
        }
    }
}
