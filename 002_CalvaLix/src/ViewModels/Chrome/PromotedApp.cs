/*
 * Holds one promoted-app tile for the chrome menu: its text, target URL, an icon loaded from this
 * assembly's resources and three frozen brushes. Everything is computed in the constructor, so an
 * instance does not change after creation.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalvaLix.ViewModels.Chrome;

public class PromotedApp
{
    private readonly string _title;
    private readonly string _subtitle;
    private readonly string _url;
    private readonly ImageSource _logo;
    private readonly Brush _background;
    private readonly Brush _border;
    private readonly Brush _hover;

    /// <summary>
    /// The executing assembly's name, used to build pack URIs to its embedded resources.
    /// </summary>
    private static readonly string Assembly = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name!;

    /// <summary>
    /// The tile's colours come from its accent: the tile itself, a lighter border and a hover shade.
    /// </summary>
    public PromotedApp(string title, string subtitle, string url, string logoPath, Color accent)
    {
        _title = title;
        _subtitle = subtitle;
        _url = url;
        _logo = LoadIco(logoPath);
        _background = Frozen(new SolidColorBrush(accent));
        // The border ignores the accent: it is white with alpha 0x30, that is 48 of 255.
        _border = Frozen(new SolidColorBrush(WithAlpha(Colors.White, 0x30)));
        // Hover keeps the accent's RGB and sets alpha 0xCC, 204 of 255, about 80% opacity.
        _hover = Frozen(new SolidColorBrush(WithAlpha(accent, 0xCC)));
    }

    public string Title => _title;

    public string Subtitle => _subtitle;

    public string Url => _url;

    public ImageSource Logo => _logo;

    public Brush TileBackground => _background;

    public Brush BorderBrush => _border;

    public Brush HoverBrush => _hover;

    private static ImageSource LoadIco(string assetPath)
    {
        var uri = new Uri("pack://application:,,,/" + Assembly + ";component/" + assetPath, UriKind.Absolute);
        var image = new BitmapImage();
        image.BeginInit();
        image.UriSource = uri;
        // OnLoad reads the whole image during EndInit, which allows freezing it straight
        // afterwards and keeps no stream open.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
    }

    private static Color WithAlpha(Color color, byte alpha) =>
        Color.FromArgb(alpha, color.R, color.G, color.B);

    private static T Frozen<T>(T freezable) where T : Freezable
    {
        // Freezes only when the object allows it and returns the same instance either way.
        if (freezable.CanFreeze)
            freezable.Freeze();
        return freezable;
    }
}
