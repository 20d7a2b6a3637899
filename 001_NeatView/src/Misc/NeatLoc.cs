/*
 * Sends every UI string lookup through one proxy provider and tells interested code when the
 * language changes. NeatLoc.Current keeps the same instance throughout. Set swaps the provider
 * inside it, which makes bindings read every key again and then notifies the weakly held listeners
 * and the LanguageChanged event. A lookup falls back from the provider to the built-in English
 * table and then to the key itself. NeatLocExtension lets XAML bind to a key on the proxy, with
 * the English text as the binding's fallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;

namespace NeatView.Misc
{
    public static class NeatLoc
    {
        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Listeners are held weakly, so registering one does not keep it alive. The same listener
        /// added twice is stored twice and notified twice.
        /// </summary>
        public static void AddListener(INeatLocListener listener)
        {
            if (listener == null) return;
            lock (ListenersGate)
            {
                Listeners.Add(new WeakReference<INeatLocListener>(listener));
            }
        }

        public static void RemoveListener(INeatLocListener listener)
        {
            if (listener == null) return;
            lock (ListenersGate)
            {
                // Removes every entry for this listener and also prunes entries whose target has
                // been collected.
                Listeners.RemoveAll(reference => !reference.TryGetTarget(out var target) || ReferenceEquals(target, listener));
            }
        }

        private static readonly object ListenersGate = new object();
        private static readonly List<WeakReference<INeatLocListener>> Listeners = new List<WeakReference<INeatLocListener>>();

        /// <summary>
        /// A single proxy instance, so bindings made before Set keep working after the provider
        /// changes.
        /// </summary>
        public static ILocalizationProvider Current { get; } = new NeatLocProxy();


        /// <summary>
        /// A null provider restores the English fallback. Setting the same provider again still
        /// raises a language change.
        /// </summary>
        public static void Set(ILocalizationProvider provider)
        {
            ((NeatLocProxy)Current).Inner = provider;
        }

        /// <summary>
        /// Lookup order, as for bindings to Current: the provider, then the English defaults, then
        /// the key itself. The result is never null for a known or unknown key.
        /// </summary>
        public static string Get(string key)
        {
            return Current[key];
        }

        internal static void RaiseLanguageChanged()
        {
            // Listeners are notified before the static event.
            NotifyListeners();
            LanguageChanged?.Invoke(null, EventArgs.Empty);
        }

        private static void NotifyListeners()
        {
            List<INeatLocListener> alive;
            lock (ListenersGate)
            {
                alive = new List<INeatLocListener>(Listeners.Count);
                // Dead references are pruned while live targets are copied out. The callbacks run
                // after the lock is released, so a listener may add or remove listeners from its
                // handler.
                Listeners.RemoveAll(reference =>
                {
                    if (!reference.TryGetTarget(out var target)) return true;
                    alive.Add(target);
                    return false;
                });
            }
            foreach (var listener in alive)
            {
                // A listener that throws is ignored, so the remaining listeners are still
                // notified.
                try { listener.OnLanguageChanged(); }
                catch (Exception) { }
            }
        }

        private sealed class NeatLocProxy : ILocalizationProvider
        {
            private ILocalizationProvider _inner = new FallbackLocalizationProvider();

            public ILocalizationProvider Inner
            {
                get => _inner;
                set
                {
                    // Unsubscribing the old provider stops it from forwarding changes once it has
                    // been replaced.
                    if (_inner != null)
                        _inner.PropertyChanged -= OnInnerPropertyChanged;

                    _inner = value ?? new FallbackLocalizationProvider();
                    _inner.PropertyChanged += OnInnerPropertyChanged;
                    // "Item[]" is the name WPF uses for an indexer, so every binding with a [key]
                    // path reads its value again.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
                    RaiseLanguageChanged();
                }
            }

            // A provider's null falls back to the English defaults, then the key, as Get promises.
            public string this[string key] => _inner[key] ?? (NeatLocDefaults.Values.TryGetValue(key, out var defaultValue) ? defaultValue : key);

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnInnerPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                PropertyChanged?.Invoke(this, e);
                // Every inner change is forwarded, but only an indexer-wide change counts as a new
                // language.
                if (e.PropertyName == "Item[]") RaiseLanguageChanged();
            }
        }

        private sealed class FallbackLocalizationProvider : ILocalizationProvider
        {
            public string this[string key]
            {
                get
                {
                    var _ = PropertyChanged;
                    // An unknown key comes back unchanged, so "Foo" gives "Foo".
                    return NeatLocDefaults.Values.TryGetValue(key, out var value) ? value : key;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }

    internal static class NeatLocDefaults
    {
        /// <summary>
        /// English text for each key; read by the proxy, the fallback provider and
        /// NeatLocExtension.
        /// </summary>
        internal static readonly Dictionary<string, string> Values = new Dictionary<string, string>
        {
            {"NeatView.Common.OK", "OK"},
            {"NeatView.Common.Cancel", "Cancel"},
            {"NeatView.Common.Yes", "Yes"},
            {"NeatView.Common.No", "No"},
            {"NeatView.Wizard.Cancel", "CANCEL"},
            {"NeatView.Wizard.Back", "BACK"},
            {"NeatView.ErrorDialog.SendReport", "Send Report"},
            {"NeatView.ErrorDialog.Error", "Error"},
            {"NeatView.ErrorDialog.SomethingWentWrong", "Something went wrong"},
            {"NeatView.ErrorDialog.ReportSent", "Error report was sent! Thank you"},
            {"NeatView.Settings.Header", "Settings"},
            {"NeatView.Skin.Light", "Light"},
            {"NeatView.Skin.Dark", "Dark"},
            {"NeatView.Skin.Nocturne", "Nocturne"},
            {"NeatView.Skin.Ember", "Ember"},
            {"NeatView.Skin.Obsidian", "Obsidian"},
            {"NeatView.Skin.Mist", "Mist"},
            {"NeatView.Skin.Parchment", "Parchment"},
            {"NeatView.Skin.Daylight", "Daylight"},
            {"NeatView.Skin.Pine", "Pine"},
            {"NeatView.Skin.Sage", "Sage"},
            {"NeatView.DatePicker.Title", "Select Date"},
            {"NeatView.DatePicker.Today", "Today"},
            {"NeatView.Prompt.Watermark", "Type here"},
            {"NeatView.Prompt.ValidationEmpty", "Please enter a value"},
            {"NeatView.Tabs.NewTab", "New tab"},
            {"NeatView.Tabs.CloseTab", "Close tab"},
            {"NeatView.Tabs.CloseOtherTabs", "Close other tabs"},
            {"NeatView.Tabs.CloseAllTabs", "Close all tabs"},
            {"NeatView.WeekDay.Sun", "Sun"},
            {"NeatView.WeekDay.Mon", "Mon"},
            {"NeatView.WeekDay.Tue", "Tue"},
            {"NeatView.WeekDay.Wed", "Wed"},
            {"NeatView.WeekDay.Thu", "Thu"},
            {"NeatView.WeekDay.Fri", "Fri"},
            {"NeatView.WeekDay.Sat", "Sat"},
            {"NeatView.Duration.Hours", "Hrs"},
            {"NeatView.Duration.Minutes", "Min"},
            {"NeatView.HotkeyBox.Unconfirmed", "Unconfirmed"},
        };
    }

    [MarkupExtensionReturnType(typeof(string))]
    public class NeatLocExtension : MarkupExtension
    {
        public NeatLocExtension() { }

        public NeatLocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // An empty or missing key yields an empty string and no binding.
            if (string.IsNullOrEmpty(Key)) return string.Empty;
            // For the key NeatView.Tabs.NewTab the path is [NeatView.Tabs.NewTab], an indexer read
            // on Current. OneWay keeps the value updating whenever the proxy raises Item[].
            // FallbackValue shows "New tab" if the binding cannot be resolved.
            var binding = new Binding($"[{Key}]")
            {
                Source = NeatLoc.Current,
                Mode = BindingMode.OneWay,
                FallbackValue = NeatLocDefaults.Values.TryGetValue(Key, out var fallback) ? fallback : Key,
            };
            // Returning the binding's own ProvideValue makes the extension act like an inline
            // Binding on the target property.
            return binding.ProvideValue(serviceProvider);
        }
    }

}
