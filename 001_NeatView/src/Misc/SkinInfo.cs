using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NeatView.Misc
{
    /// <summary>
    /// One theme skin: its name, base skin, and the background and accent
    /// swatches shown in the skin picker. The swatches are read from the skin
    /// dictionary merged into the application.
    /// </summary>
    public sealed class SkinInfo : INotifyPropertyChanged
    {
        private Brush _background;
        private Brush _accent;
        private bool _resolved;
        private bool _isGated;

        /// <summary>
        /// Instances are created only inside this assembly. Name, Base and IsDark never change
        /// afterwards.
        /// </summary>
        internal SkinInfo(string name, string baseSkin, bool isDark)
        {
            Name = name;
            Base = baseSkin;
            IsDark = isDark;
        }

        public string Name { get; }
        public string Base { get; }
        public bool IsDark { get; }

        public bool IsGated
        {
            get => _isGated;
            // Raises PropertyChanged only when the value actually changes.
            internal set
            {
                if (_isGated == value) return;
                _isGated = value;
                Raise(nameof(IsGated));
            }
        }

        /// <summary>
        /// Resolved on first read. Background and Accent raise no change notice.
        /// </summary>
        public Brush Background
        {
            get
            {
                Resolve();
                return _background;
            }
        }

        public Brush Accent
        {
            get
            {
                Resolve();
                return _accent;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Reads the skin dictionary merged into the app and lifts the two swatch
        // brushes out of it, once. The brushes are cloned and frozen.
        private void Resolve()
        {
            if (_resolved) return;
            // Set before the attempt, so a failure or a missing Application is never retried and
            // both swatches stay null.
            _resolved = true;
            try
            {
                if (Application.Current == null) return;
                var dict = Application.Current.Resources.MergedDictionaries
                    .OfType<SkinResourceDictionary>()
                    .Where(d => string.Equals(d.SkinName, Name, StringComparison.OrdinalIgnoreCase))
                    .Select(d => d.SkinSource)
                    .Where(u => u != null);
                foreach (var source in dict)
                {
                    // Loads a separate copy from the source, so this works even while the merged
                    // instance is emptied.
                    var rd = new ResourceDictionary { Source = source };
                    if (!(rd["BackgroundBrush"] is Brush background)) continue;
                    _background = Freeze(background);
                    // When there is no usable AccentColor brush, the accent falls back to the
                    // background swatch.
                    _accent = Freeze(rd["AccentColor"] as Brush) ?? _background;
                    return;
                }
            }
            catch { }
        }

        private static Brush Freeze(Brush b)
        {
            if (b == null) return null;
            // Clones before freezing so the brush inside the loaded dictionary is left unfrozen.
            // Already-frozen or unfreezable brushes are returned as they are.
            if (b.CanFreeze && !b.IsFrozen) b = b.Clone();
            if (b.CanFreeze && !b.IsFrozen) b.Freeze();
            return b;
        }

        private void Raise(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public override string ToString() => Name;
    }
}
