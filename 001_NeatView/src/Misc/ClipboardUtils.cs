/*
 * Reads plain text from a WPF IDataObject in at most two attempts, treating a busy clipboard or
 * out-of-memory error as a reason to retry once.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace NeatView.Misc
{
    public static class ClipboardUtils
    {
        private const int RetryDelayMs = 50;

        public static bool TryGetText(IDataObject dataObject, out string text)
        {
            text = null;

            if (dataObject == null) return false;

            // The second attempt first waits RetryDelayMs; a missing Text format returns false at
            // once, without a retry.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (attempt > 0) Thread.Sleep(RetryDelayMs);

                try
                {
                    if (!dataObject.GetDataPresent(DataFormats.Text)) return false;

                    // Convert.ToString turns a null payload into an empty string, so success never
                    // leaves text null.
                    text = Convert.ToString(dataObject.GetData(DataFormats.Text));
                    return true;
                }
                catch (ExternalException)
                {
                    // Clipboard was busy / locked by another process; retry once.
                }
                catch (OutOfMemoryException)
                {
                    // Clipboard data unavailable; retry once.
                }
            }

            // Both attempts threw, so text is still null.
            return false;
        }
    }
}
