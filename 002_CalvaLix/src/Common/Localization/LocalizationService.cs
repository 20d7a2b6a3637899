/*
 * Loads translation dictionaries from "Translations.*.resx" files in Plugins\CalvaLix at
 * construction, keyed by the language code taken from each file name. A lookup tries the current
 * language, then "en", then returns "[key]". SetLanguage switches the current code, sets the
 * thread cultures and raises notifications. AvailableLanguages lists English first, then the other
 * loaded codes in alphabetical order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CalvaLix.Common.Localization
{
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// Language codes are matched case-insensitively. Each inner dictionary uses ordinal keys,
        /// so translation keys are case-sensitive.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts as "en" even when no English file was loaded; GetText then falls through to
        /// "[key]".
        /// </summary>
        private string _currentLanguage = "en";
        private readonly List<LanguageInfo> _availableLanguages = new List<LanguageInfo>();

        public event PropertyChangedEventHandler PropertyChanged;

        public LocalizationService()
        {
            Initialize();
        }

        public string this[string key] => GetText(key);

        /// <summary>
        /// Formats the text with the arguments. For example, "{0} items" with 3 gives "3 items". If
        /// the text does not fit the arguments, such as "{1}" with a single argument, the
        /// unformatted text is returned.
        /// </summary>
        public string Get(string key, params object[] args)
        {
            var result = GetText(key);
            if (args == null || args.Length == 0)
                return result;
            try
            {
                return string.Format(result, args);
            }
            catch (FormatException)
            {
                return result;
            }
        }

        public string CurrentLanguage => _currentLanguage;
        public IReadOnlyList<LanguageInfo> AvailableLanguages => _availableLanguages;

        /// <summary>
        /// The steps run in order: an empty code becomes "en", a code equal to the current one
        /// returns with no notification, and a code that was not loaded becomes "en".
        /// </summary>
        public void SetLanguage(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
                languageCode = "en";

            if (string.Equals(languageCode, _currentLanguage, StringComparison.OrdinalIgnoreCase))
                return;

            if (!_languages.ContainsKey(languageCode))
                languageCode = "en";

            _currentLanguage = languageCode;

            // Cultures the runtime does not know are ignored; the text language still switches.
            try
            {
                var cultureInfo = CultureInfo.GetCultureInfo(languageCode);
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            }
            catch (CultureNotFoundException)
            {
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
        }

        private string GetText(string key)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;

            // Example: key "Title" missing from both the current language and "en" comes back as
            // "[Title]". NeatViewLocBridge relies on this format.
            if (_languages.TryGetValue(_currentLanguage, out var langDict) && langDict.TryGetValue(key, out var value))
                return value;

            if (_languages.TryGetValue("en", out var enDict) && enDict.TryGetValue(key, out var enValue))
                return enValue;

            return "[" + key + "]";
        }

        private void Initialize()
        {
            var pluginDir = GetPluginDirectory();
            // With no plugin folder, no dictionaries load and only the English entry is listed.
            if (pluginDir != null && Directory.Exists(pluginDir))
            {
                foreach (var file in Directory.GetFiles(pluginDir, "Translations.*.resx"))
                {
                    // "Translations.de" gives "de". A later file whose code differs only in case
                    // overwrites an earlier one.
                    var code = ParseFileName(Path.GetFileNameWithoutExtension(file));
                    var dict = ParseResxFile(file);
                    // Files that fail to parse come back null and are skipped.
                    if (dict != null)
                        _languages[code] = dict;
                }
            }

            // English is always listed, and always first, whether or not a file for it exists.
            _availableLanguages.Add(new LanguageInfo("en", "English", GetFlagEmoji("en")));

            foreach (var kvp in _languages.Keys.OrderBy(key => key, StringComparer.OrdinalIgnoreCase))
            {
                if (!string.Equals(kvp, "en", StringComparison.OrdinalIgnoreCase))
                    _availableLanguages.Add(new LanguageInfo(kvp, GetNativeDisplayName(kvp), GetFlagEmoji(kvp)));
            }
        }

        /// <summary>
        /// Maps language codes to flag emoji. Lookups ignore case.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageFlags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "en", "🇺🇸" },
            { "cs", "🇨🇿" },
            { "de", "🇩🇪" },
            { "fr", "🇫🇷" },
            { "es", "🇪🇸" },
            { "it", "🇮🇹" },
            { "pl", "🇵🇱" },
            { "pt", "🇧🇷" },
            { "nl", "🇳🇱" },
            { "ru", "🇷🇺" },
            { "he", "🇮🇱" },
            { "iw", "🇮🇱" },
            { "zh-Hans", "🇨🇳" },
            { "zh-Hant", "🇹🇼" },
            { "zh-Hans-CN", "🇨🇳" },
            { "zh-Hans-SG", "🇸🇬" },
            { "zh-Hant-HK", "🇭🇰" },
            { "zh-Hant-TW", "🇹🇼" },
            { "ja", "🇯🇵" },
            { "ko", "🇰🇷" },
        };

        private static string GetFlagEmoji(string code)
        {
            if (LanguageFlags.TryGetValue(code, out var flag))
                return flag;

            // Falls back to the part before the first dash, so "de-AT" uses the "de" flag. A code
            // with no match returns its lower-cased text in place of a flag.
            var dashIndex = code.IndexOf('-');
            if (dashIndex > 0 && LanguageFlags.TryGetValue(code.Substring(0, dashIndex), out var baseFlag))
                return baseFlag;

            return code.ToLowerInvariant();
        }

        private static string GetPluginDirectory()
        {
            // Translations are read from Plugins\CalvaLix under the base directory.
            var baseDir = AppDomain.CurrentDomain.BaseDirectory ?? Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return string.IsNullOrEmpty(baseDir) ? null : Path.Combine(baseDir, "Plugins", "CalvaLix");
        }

        private static string ParseFileName(string fileName)
        {
            var dotIndex = fileName.IndexOf('.');
            // Takes the text after the first dot; a name with no dot counts as English.
            return dotIndex >= 0 ? fileName.Substring(dotIndex + 1) : "en";
        }

        private static string GetNativeDisplayName(string code)
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(code);
                var native = culture.NativeName;
                if (!string.IsNullOrEmpty(native))
                {
                    var capped = char.ToUpper(native[0]);
                    return capped + native.Substring(1);
                }
            }
            catch (CultureNotFoundException)
            {
            }

            return code;
        }

        private static Dictionary<string, string> ParseResxFile(string path)
        {
            try
            {
                var dict = new Dictionary<string, string>(StringComparer.Ordinal);
                var xdoc = XDocument.Load(path);

                foreach (var el in xdoc.Descendants("data"))
                {
                    var name = (string)el.Attribute("name");
                    // Skips entries with no name and entries that carry a mimetype or type
                    // attribute, which mark non-string resources. A repeated name keeps its last
                    // value.
                    if (string.IsNullOrEmpty(name) || el.Attribute("mimetype") != null || el.Attribute("type") != null)
                        continue;

                    var valueEl = el.Element("value");
                    if (valueEl != null)
                        dict[name] = valueEl.Value;
                }

                return dict;
            }
            catch (Exception)
            {
                // Any load or parse error makes the whole file count as unusable.
                return null;
            }
        }
    }
}
