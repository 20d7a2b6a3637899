using System;
using System.Windows;

namespace NeatView.Misc
{
    /// <summary>
    /// A theme skin's color resources. The dictionary stays merged and switches
    /// between the skin's resources and empty, as the skin manager decides, so
    /// the theme swaps without shuffling merged-dictionary order.
    /// </summary>
    public class SkinResourceDictionary : ResourceDictionary
    {
        private readonly string _assembly;
        private readonly string _name;
        private Uri _source;
        // The state this instance is currently being served in: shipping the skin
        // resources, or emptied.
        private bool _live;

        public SkinResourceDictionary(string assembly, string name)
        {
            _assembly = assembly;
            _name = name;
        }

        public string SkinName => _name;
        public string AssemblyName => _assembly;

        // Location of the skin's resources; setting it re-syncs the dictionary.
        public Uri SkinSource
        {
            get => _source;
            set
            {
                // Assigned before the sync, so UpdateSource compares against the new URI.
                _source = value;
                UpdateSource();
            }
        }

        // Syncs the resources with the live state: the skin's own, or emptied. When
        // nothing changed this is a no-op; a real transition swaps the Source or
        // clears the dictionary.
        public void UpdateSource()
        {
            bool live = AppSkin.Current.ShouldLoad(_assembly, _name);
            // Returns early when the state is unchanged and, if live, the loaded Source already
            // matches. A changed URI on a live skin therefore still reloads.
            if (live == _live && (!live || Source == _source)) return;
            // Going live with no source yet loads nothing. A later SkinSource set loads it,
            // because Source and _source then differ.
            if (live) { if (_source != null) Source = _source; }
            else Clear();
            _live = live;
        }
    }

}
