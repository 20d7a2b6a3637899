using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace NeatView.Misc
{
    /// <summary>
    /// AllowMultiple lets one assembly declare several dictionaries, each merged in declaration
    /// order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ResourcePath : Attribute
    {
        public ResourcePath(string path)
        {
            Path = path;
        }
        public string Path { get; }
    }

    /// <summary>
    /// Marks a theme skin defined by an assembly. The loader registers the skin
    /// name with the skin manager and merges its color dictionary.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class SkinResourcePath : ResourcePath
    {
        public SkinResourcePath(string name, string path, string baseSkin = null)
            : base(path)
        {
            Name = name;
            BaseSkin = baseSkin;
        }

        public string Name { get; }

        // Skin this one builds on; passed to the skin manager on registration.
        public string BaseSkin { get; }
    }

    public static class ResourceLoader
    {
        /// <summary>
        /// Keyed by the assembly's full name, so a repeated call for the same assembly does
        /// nothing.
        /// </summary>
        private static readonly HashSet<string> Loaded =
            new HashSet<string>(StringComparer.Ordinal);

        public static void LoadAssemblyResources(Assembly assembly)
        {
            // Regular dictionaries are merged before the skin dictionaries.
            if (assembly == null || !Loaded.Add(assembly.FullName)) return;

            LoadRegularResources(assembly);
            LoadSkinResources(assembly);
        }

        private static void LoadSkinResources(Assembly assembly)
        {
            var skins = assembly.GetCustomAttributes(typeof(SkinResourcePath), false)
                .OfType<SkinResourcePath>()
                .ToList();
            if (skins.Count == 0) return;

            var assemblyName = assembly.GetName().Name;
            // Register every name before any dictionary is merged, so a skin whose
            // base points to a skin registered later in this same assembly still
            // wires up.
            foreach (var skin in skins)
            {
                AppSkin.Current.RegisterSkin(skin.Name, skin.BaseSkin);
                AppSkin.Current.RegisterDictionary(assemblyName, skin.Name);
            }

            foreach (var skin in skins)
            {
                // Pack-relative URI. Example: assembly "Foo" and path "Skins/Dark.xaml" give
                // "/Foo;component/Skins/Dark.xaml".
                var skinUri = new Uri($"/{assemblyName};component/{skin.Path}", UriKind.Relative);
                // Setting SkinSource runs UpdateSource, so the dictionary receives resources only
                // if the skin manager marks this skin as live.
                Application.Current.Resources.MergedDictionaries.Add(
                    new SkinResourceDictionary(assemblyName, skin.Name) { SkinSource = skinUri });
            }
        }

        private static void LoadRegularResources(Assembly assembly)
        {
            // GetCustomAttributes also returns derived SkinResourcePath attributes, so they are
            // filtered out here and handled by LoadSkinResources.
            var resourcePaths = assembly.GetCustomAttributes(typeof(ResourcePath), false)
                .OfType<ResourcePath>()
                .Where(a => !(a is SkinResourcePath));

            foreach (var resourcePath in resourcePaths)
            {
                var uri = new Uri($"/{assembly.GetName().Name};component/{resourcePath.Path}", UriKind.Relative);
                var resource = Application.LoadComponent(uri) as ResourceDictionary;

                // A component whose root is not a ResourceDictionary is skipped.
                if (resource != null)
                    Application.Current.Resources.MergedDictionaries.Add(resource);
            }
        }
    }
}
