/*
 * Holds one immutable promo entry: its name and tagline are resolved through Loc on each read, its
 * image path is built from its key, and its accent color is parsed once into a frozen brush.
 */
using System.Windows.Media;
using CalvaLix.Common.Localization;

namespace CalvaLix.ViewModels.Chrome;

public class PromoItemVm
{
    private readonly string _imageKey;
    private readonly string _name;
    private readonly string _tagline;
    private readonly string _url;
    private readonly Brush _accentBrush;

    public PromoItemVm(string imageKey, string name, string tagline, string url, string color)
    {
        _imageKey = imageKey;
        _name = name;
        _tagline = tagline;
        _url = url;
        _accentBrush = Brush(color);
    }

    public string ImageKey => _imageKey;
    // Name and tagline are translation keys.
    public string Name => Loc.Get(_name);
    public string Tagline => Loc.Get(_tagline);
    public string Url => _url;
    public Brush AccentBrush => _accentBrush;

    /// <summary>
    /// Example: key "indalo" yields that fixed folder path ending in "indalo.jpg".
    /// </summary>
    public string ImageUri => "/StaticAssets/.umbraco-media/promo/" + ImageKey + ".jpg";

    private static Brush Brush(string color)
    {
        var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        // Freezing makes the brush immutable so it can be shared and used from any thread.
        b.Freeze();
        return b;
    }
}
