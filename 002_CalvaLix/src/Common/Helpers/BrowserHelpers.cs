using System;
using System.Diagnostics;

namespace CalvaLix.Common.Helpers
{
    public static class BrowserHelpers
    {
        /// <summary>Opens the address in the default browser; a failure is ignored.</summary>
        public static void OpenWebsite(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception)
            {
                // No browser, or no valid address: nothing to open.
            }
        }
    }
}
