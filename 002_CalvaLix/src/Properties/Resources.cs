using System.IO;

namespace CalvaLix.Properties
{
    /// <summary>
    /// Texts shipped inside CalvaLix.exe.
    /// </summary>
    internal static class Resources
    {
        /// <summary>The status page, with its __LIVE_TEXT__, __PASSWORD_FLAG__ and __HANDLER_ID__ placeholders.</summary>
        internal static string CalvaLixStatus
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("CalvaLix.Properties.CalvaLixStatus.html"))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
