/*
 * Immutable description of one selectable language: its code, its name in that language and a
 * country code, with ToString returning the native name.
 */
namespace CalvaLix.Common.Localization
{
    public class LanguageInfo
    {
        private readonly string _code;
        private readonly string _nativeName;
        private readonly string _countryCode;

        public LanguageInfo(string code, string nativeName, string countryCode)
        {
            _code = code;
            _nativeName = nativeName;
            _countryCode = countryCode;
        }

        public string Code => _code;
        public string NativeName => _nativeName;
        public string CountryCode => _countryCode;

        public override string ToString() => _nativeName;
    }
}
