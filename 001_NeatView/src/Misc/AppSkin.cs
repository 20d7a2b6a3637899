namespace NeatView.Misc;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ViewModels;

/// <summary>
/// Process-wide skin catalogue. Registration order defines the cycling order for next and previous.
/// </summary>
public class AppSkin : INotifyPropertyChanged
{
    public const string DarkBase = @"Dark";
    public const string LightBase = @"Light";

    private static AppSkin   _current;
    private string           _skin;
    private Func<string, bool> _gate;
    private readonly List<string>                          _skins = [];
    /// <summary>
    /// Both lookups ignore case, so "dark" and "Dark" share one entry.
    /// </summary>
    private readonly Dictionary<string, string>            _bases = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, HashSet<string>>   _byAssembly = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<SkinInfo>                         _infos = [];

    private AppSkin()
    {
    }

    public static AppSkin Current => _current ?? (_current = new AppSkin());

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler SkinChanged;

    // ---------- selection ----------

    /// The active skin — one of <see cref="Skins"/>.
    public string Skin
    {
        get => _skin;
        private set
        {
            // The comparison is ordinal, so a change in case alone still counts as a change and
            // raises every dependent property.
            if (string.Equals(_skin, value, StringComparison.Ordinal)) return;
            _skin = value;
            // Every one of these properties is derived from _skin, so all of them are raised
            // together.
            Raise(nameof(Skin));
            Raise(nameof(SelectedSkin));
            Raise(nameof(SelectedSkinInfo));
            Raise(nameof(Base));
            Raise(nameof(IsDark));
            Raise(nameof(IsLight));
        }
    }

    /// Every registered skin, in registration order.
    public IReadOnlyList<string> Skins => _skins;

    public string SelectedSkin
    {
        get => Skin;
        set { if (!string.IsNullOrEmpty(value)) ChangeSkin(value); }
    }

    // ---------- skin catalogue ----------

    /// Every registered skin plus the metadata the skin picker shows for it.
    public IReadOnlyList<SkinInfo> SkinList => _infos;

    /// The current skin as a <see cref="SkinInfo"/> — the same object found in
    /// <see cref="SkinList"/>.
    public SkinInfo SelectedSkinInfo
    {
        get => _infos.FirstOrDefault(i => string.Equals(i.Name, _skin, StringComparison.OrdinalIgnoreCase));
        set { if (value != null) ChangeSkin(value.Name); }
    }

    /// Skin-entitlement check. A skin is marked gated when it returns true.
    public Func<string, bool> SkinGate
    {
        get => _gate;
        set { _gate = value; RefreshGates(); }
    }

    /// Re-evaluate <see cref="SkinInfo.IsGated"/> for every skin — call when the
    /// entitlement behind <see cref="SkinGate"/> changes.
    public void RefreshGates()
    {
        // With no gate set, no skin is gated.
        foreach (var info in _infos) info.IsGated = _gate != null && _gate(info.Name);
    }

    /// True when <paramref name="skin"/> is a base theme (<see cref="DarkBase"/> or
    /// <see cref="LightBase"/>).
    public bool IsBase(string skin) => string.Equals(skin, DarkBase, StringComparison.OrdinalIgnoreCase)
        || string.Equals(skin, LightBase, StringComparison.OrdinalIgnoreCase);

    /// True when <paramref name="skin"/> is currently gated out by <see cref="SkinGate"/>.
    public bool IsGated(string skin)
    {
        var info = _infos.FirstOrDefault(i => string.Equals(i.Name, skin, StringComparison.OrdinalIgnoreCase));
        return info != null && info.IsGated;
    }

    // ---------- theme of the current skin ----------

    /// The colour family of the current skin, as given by <see cref="BaseOf"/>;
    /// <c>null</c> when no skin is set.
    public string Base => BaseOf(Skin);

    /// True when the current skin resolves to <see cref="DarkBase"/>; for any other
    /// family the active palette is probed.
    public bool IsDark
    {
        get
        {
            var b = Base;
            if (string.Equals(b, LightBase, StringComparison.OrdinalIgnoreCase)) return false;
            if (string.Equals(b, DarkBase, StringComparison.OrdinalIgnoreCase))  return true;
            // Reached for skins whose family is neither Light nor Dark, and when no skin is set.
            return ProbeIsDark();
        }
    }

    /// True when the current skin is not dark.
    public bool IsLight => !IsDark;

    // ---------- commands ----------

    public ICommand NextSkinCommand     => new DelegateCommand(SwitchToNextSkin);
    public ICommand PreviousSkinCommand => new DelegateCommand(SwitchToPreviousSkin);

    // ---------- catalogue ----------

    /// Colour family of <paramref name="skin"/> as registered. A skin that was never
    /// registered returns its own name.
    public string BaseOf(string skin)
    {
        if (string.IsNullOrEmpty(skin)) return null;
        // Example: after RegisterSkin("Ocean", "Dark"), BaseOf("Ocean") is "Dark".
        // BaseOf("Unknown") is "Unknown".
        return _bases.TryGetValue(skin, out var b) && !string.IsNullOrEmpty(b) ? b : skin;
    }

    /// Adds a skin to the selectable list. <paramref name="baseSkin"/> names its colour
    /// family; omit it and the skin starts its own family. The first registered skin
    /// becomes the current one.
    public void RegisterSkin(string name, string baseSkin = null)
    {
        if (string.IsNullOrEmpty(name)) return;
        // The first non-empty family sticks. Registering the same name again with another base
        // does not change it.
        if (!_bases.ContainsKey(name) || string.IsNullOrEmpty(_bases[name]))
            _bases[name] = string.IsNullOrEmpty(baseSkin) ? name : baseSkin;
        if (!_skins.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            _skins.Add(name);
            var b = _bases[name];
            var info = new SkinInfo(name, b,
                !string.Equals(b, LightBase, StringComparison.OrdinalIgnoreCase))
            { IsGated = _gate != null && _gate(name) };
            _infos.Add(info);
            Raise(nameof(SkinList));
        }
        // Only the first registration sets the current skin. It does so without Apply and without
        // SkinChanged.
        if (string.IsNullOrEmpty(_skin)) Skin = name;
    }

    /// Remembers which skin a satellite assembly's dictionary belongs to, so
    /// <see cref="ShouldLoad"/> can keep that assembly's stylesheet resident while
    /// one of its own skins is current.
    public void RegisterDictionary(string assembly, string skinName)
    {
        if (string.IsNullOrEmpty(assembly) || string.IsNullOrEmpty(skinName)) return;
        if (!_byAssembly.TryGetValue(assembly, out var set))
            _byAssembly[assembly] = set = new(StringComparer.OrdinalIgnoreCase);
        set.Add(skinName);
    }

    /// Whether <paramref name="assembly"/>'s <paramref name="skinName"/> dictionary should
    /// stay resident under the current skin.
    public bool ShouldLoad(string assembly, string skinName)
    {
        // Example: "Ocean" has base "Dark", and assembly A registered "Ocean". While "Ocean" is
        // current, A's "Ocean" loads and A's "Dark" does not. Another assembly's "Dark" still
        // loads.
        if (string.IsNullOrEmpty(_skin) || string.IsNullOrEmpty(skinName)) return false;
        if (string.Equals(skinName, _skin, StringComparison.OrdinalIgnoreCase)) return true;

        // One stylesheet per assembly: if this assembly carries one of its own skins
        // and the current skin is among them, only that skin's dictionary stays loaded.
        if (!string.IsNullOrEmpty(assembly)
            && _byAssembly.TryGetValue(assembly, out var own)
            && own.Contains(_skin)) return false;

        // Otherwise only the theme base's own dictionary survives the switch.
        return string.Equals(skinName, BaseOf(_skin), StringComparison.OrdinalIgnoreCase);
    }

    // ---------- switching ----------

    public void SwitchToNextSkin()     => Step(+1);
    public void SwitchToPreviousSkin() => Step(-1);

    /// Resolve <paramref name="newSkin"/>, <see cref="Apply"/> it, then raise
    /// <see cref="SkinChanged"/> when the skin actually changed. Returns false when
    /// no skin could be resolved.
    public bool ChangeSkin(string newSkin)
    {
        var resolved = Resolve(newSkin);
        if (string.IsNullOrEmpty(resolved)) return false;

        // Computed before Skin is assigned. Apply always runs, even when the skin is unchanged,
        // but SkinChanged is raised only on a real change.
        bool changed = !string.Equals(resolved, _skin, StringComparison.Ordinal);

        Skin = resolved;
        Apply();
        // IsDark may probe the palette, so it is raised again once Apply has loaded the new one.
        if (changed)
        {
            Raise(nameof(IsDark));
            Raise(nameof(IsLight));
            SkinChanged?.Invoke(this, EventArgs.Empty);
        }
        return true;
    }

    /// Re-read every <see cref="SkinResourceDictionary"/> in the merged dictionaries
    /// against the current skin.
    public void Apply()
    {
        // Without a running WPF application there are no resources to refresh.
        if (Application.Current == null) return;

        foreach (var dict in Application.Current.Resources.MergedDictionaries)
        {
            if (dict is SkinResourceDictionary s) s.UpdateSource();
        }
    }

    private string Resolve(string requested)
    {
        if (_skins.Count == 0) return null;

        if (string.IsNullOrEmpty(requested)) return _skin ?? _skins[0];

        var exact = _skins.FirstOrDefault(s => string.Equals(s, requested, StringComparison.OrdinalIgnoreCase));
        if (exact != null) return exact;

        // Not registered — fall back to its base theme if that is registered, else keep
        // the current skin, else the first registered one.
        var fallback = BaseOf(requested);
        var byBase = _skins.FirstOrDefault(s => string.Equals(s, fallback, StringComparison.OrdinalIgnoreCase));
        return byBase ?? _skin ?? _skins[0];
    }

    private void Step(int delta)
    {
        if (_skins.Count == 0) return;

        int i = _skins.FindIndex(s => string.Equals(s, _skin, StringComparison.OrdinalIgnoreCase));
        // If the current skin is unknown, counting starts from index 0, so the next step lands on
        // index 1.
        if (i < 0) i = 0;

        i = (i + delta) % _skins.Count;
        // C# % keeps the sign. With three skins, (0 - 1) % 3 is -1, and adding 3 wraps it to 2,
        // the last skin.
        if (i < 0) i += _skins.Count;

        ChangeSkin(_skins[i]);
    }

    // ---------- theme probe ----------

    /// Picks dark or light from the active skin's own palette. A silent fail defaults to
    /// dark.
    private static bool ProbeIsDark()
    {
        try
        {
            // Only a SolidColorBrush is measured. A missing brush or any other brush type falls
            // through to dark.
            if (Application.Current?.TryFindResource("BackgroundBrush") is SolidColorBrush bg)
            {
                var c = bg.Color;
                // Relative luminance (perceived brightness); < 0.5 = dark.
                double luma = 0.2126 * Channel(c.R) + 0.7152 * Channel(c.G) + 0.0722 * Channel(c.B);
                return luma < 0.5;
            }
        }
        catch { }
        return true;
    }

    private static double Channel(byte v)
    {
        double c = v / 255.0;
        // sRGB linearisation. At or below 0.03928 the curve is linear, and above it is a 2.4
        // power.
        return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
    }

    private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
