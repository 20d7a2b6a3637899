/*
 * A WPF menu item that also raises INotifyPropertyChanged for extra view state: submenu open flag,
 * combined items, highlight, button color, extra items and a tier badge. Foreground and background
 * can each come from an explicit brush or from a resource key. The two sources of each pair
 * exclude each other, and the Effective properties resolve whichever one is set, while the Has
 * flags are derived from those results. Every setter compares before assigning, so assigning an
 * equal value raises no event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NeatView.Enum;

namespace NeatView.Misc {
    using System.Windows.Media;

    public class MenuItem : System.Windows.Controls.MenuItem, INotifyPropertyChanged {
        public bool IsSubOpen {
            get => _isSubOpen;
            set => SetField(ref _isSubOpen, value);
        }
        public bool IsCombined { get; set; }
        /// <summary>
        /// True only when EffectiveForeground resolves to a brush, so a key that finds no Brush
        /// counts as no custom foreground.
        /// </summary>
        public bool HasCustomForeground => EffectiveForeground != null;
        public List<MenuItem> CombinedItems { get; set; }
        public Brush CustomForeground {
            get => _customForeground;
            set {
                // A changed brush also clears the key. For example, setting a key and then
                // CustomForeground = Red leaves the key null and EffectiveForeground Red.
                if (SetField(ref _customForeground, value)) {
                    // The field is cleared directly: the key's setter would drop the brush just set.
                    _foregroundResourceKey = null;
                    OnPropertyChanged(nameof(EffectiveForeground));
                    OnPropertyChanged(nameof(HasCustomForeground));
                }
            }
        }
        public object ForegroundResourceKey {
            get => _foregroundResourceKey;
            set {
                // Mirrors CustomForeground: a changed key drops the explicit brush, and both
                // derived properties are announced again.
                if (SetField(ref _foregroundResourceKey, value)) {
                    _customForeground = null;
                    OnPropertyChanged(nameof(EffectiveForeground));
                    OnPropertyChanged(nameof(HasCustomForeground));
                }
            }
        }
        /// <summary>
        /// The explicit brush wins. Otherwise the key is looked up with TryFindResource, which
        /// searches up the element's resources to the application's. The result is null when
        /// neither is set or the key names no Brush.
        /// </summary>
        public Brush EffectiveForeground {
            get {
                if (_customForeground != null) return _customForeground;
                if (_foregroundResourceKey != null) {
                    if (TryFindResource(_foregroundResourceKey) is Brush b) return b;
                }
                return null;
            }
        }
        public bool HasCustomBackground => EffectiveBackground != null;

        public Brush CustomBackground {
            get => _customBackground;
            set {
                if (SetField(ref _customBackground, value)) {
                    // The field is cleared directly: the key's setter would drop the brush just set.
                    _backgroundResourceKey = null;
                    OnPropertyChanged(nameof(EffectiveBackground));
                    OnPropertyChanged(nameof(HasCustomBackground));
                }
            }
        }

        public object BackgroundResourceKey {
            get => _backgroundResourceKey;
            set {
                if (SetField(ref _backgroundResourceKey, value)) {
                    _customBackground = null;
                    OnPropertyChanged(nameof(EffectiveBackground));
                    OnPropertyChanged(nameof(HasCustomBackground));
                }
            }
        }

        public bool IsHighlightedItem {
            get => _isHighlightedItem;
            set {
                if (value == _isHighlightedItem) return;
                _isHighlightedItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Resolves the background pair the same way EffectiveForeground resolves the foreground
        /// pair.
        /// </summary>
        public Brush EffectiveBackground {
            get {
                if (_customBackground != null) return _customBackground;
                if (_backgroundResourceKey != null) {
                    if (TryFindResource(_backgroundResourceKey) is Brush b) return b;
                }
                return null;
            }
        }
        public ButtonColor ButtonColor {
            get => _buttonColor;
            set {
                // object.Equals boxes both enum values and compares them by value.
                if (object.Equals(value, _buttonColor)) return;
                _buttonColor = value;
                OnPropertyChanged();
            }
        }
        
        public ObservableCollection<MenuItem> ExtraItems {
            get => _extraItems;
            set {
                // object.Equals compares collections by reference, so a new collection holding the
                // same items still counts as a change.
                if (object.Equals(value, _extraItems)) return;
                _extraItems = value;
                OnPropertyChanged();
            }
        } 
        
        /// <summary>
        /// New items start with ButtonColor.None.
        /// </summary>
        private ButtonColor _buttonColor = ButtonColor.None; 
        private bool _isSubOpen;
        private Brush _customForeground;
        private object _foregroundResourceKey;
        private Brush _customBackground;
        private object _backgroundResourceKey;
        private bool _isHighlightedItem;
        private ObservableCollection<MenuItem> _extraItems;
        
        // Tier-gate: short label ("Pro" / "Premium") shown with the menu item
        // as a small badge. Settable per-item; an item without a badge leaves
        // it null.
        private string _requiredTierBadge;
        /// <summary>
        /// Null and the empty string both mean no badge, as HasRequiredTierBadge shows.
        /// </summary>
        public string RequiredTierBadge {
            get => _requiredTierBadge;
            set {
                if (value == _requiredTierBadge) return;
                _requiredTierBadge = value;
                OnPropertyChanged();
                // Re-broadcast the derived flag so bindings on it update too.
                OnPropertyChanged(nameof(HasRequiredTierBadge));
            }
        }
        public bool HasRequiredTierBadge => !string.IsNullOrEmpty(_requiredTierBadge);
       

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter can call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Returns whether the value changed, so callers raise dependent notifications only on a
        /// real change. Equality uses the type's default comparer.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        
        #endregion
    }
}
