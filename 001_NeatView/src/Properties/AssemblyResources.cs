using NeatView.Misc;

// ResourceLoader merges these into the application's resources: the styles the controls look up
// by key, and one dictionary of brushes per skin, of which only the current skin's is loaded.
[assembly: ResourcePath("src/Themes/Generic.xaml")]
[assembly: SkinResourcePath(AppSkin.DarkBase, "src/Skins/Dark.xaml")]
[assembly: SkinResourcePath(AppSkin.LightBase, "src/Skins/Light.xaml")]
