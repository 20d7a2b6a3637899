using NeatView.Misc;

// App.xaml.cs has ResourceLoader merge this into the application's resources.
[assembly: ResourcePath("src/Themes/CalvaLix.xaml")]
