using System.Globalization;

namespace CalvaLix.ViewModels.Settings
{
    /// <summary>
    /// The e-mail, status page and local program settings pages read their texts as numbered ids;
    /// each stands for itself here, so those pages show the ids.
    /// </summary>
    internal static class e
    {
        public static string fd(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
