/*
 * Adapts the localization service to NeatView's provider interface. Change notifications are
 * forwarded, and missing keys come back as null.
 */
using System.ComponentModel;
using NeatView.Misc;

namespace CalvaLix.Common.Localization
{
    internal sealed class NeatViewLocBridge : ILocalizationProvider
    {
        private readonly ILocalizationService _inner;

        public NeatViewLocBridge(ILocalizationService inner)
        {
            _inner = inner;
            // The inner service holds this handler for as long as the bridge is attached.
            _inner.PropertyChanged += OnInnerChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // A missing key comes back as "[key]"; NeatLoc then uses its own default.
        public string this[string name] => _inner[name] == "[" + name + "]" ? null : _inner[name];

        private void OnInnerChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
