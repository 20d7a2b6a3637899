/*
 * A XAML markup extension that turns a key into a one-way binding on the indexer of Loc.Current,
 * so the displayed text follows both language changes and service swaps.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace CalvaLix.Common.Localization
{
    [MarkupExtensionReturnType(typeof(string))]
    public class LocExtension : MarkupExtension
    {
        private string _key;

        public LocExtension() { }

        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // With no key, a plain empty string is returned and no binding is created.
            if (string.IsNullOrEmpty(Key))
                return string.Empty;

            // The key becomes an indexer path, for example Key "Save" gives "[Save]".
            var binding = new Binding("[" + Key + "]")
            {
                Source = Loc.Current,
                Mode = BindingMode.OneWay,
            };

            return binding.ProvideValue(serviceProvider);
        }
    }
}
