using CalvaLix.Common.Localization;

namespace CalvaLix.Common
{
    /// <summary>
    /// Translated texts by area, read in the current language.
    /// </summary>
    public class Localize
    {
        public static Localize Instance { get; } = new Localize();

        public CommonModelsTexts CommonModels { get; } = new CommonModelsTexts();

        public class CommonModelsTexts
        {
            public string SendFailed => Loc.Get("Common_SendFailed");
        }
    }
}
