using System;
using System.Windows.Media;

namespace CalvaLix.Services.Favicons
{
    public interface IFaviconService
    {
        /// <summary>Raised with the site's URL once its icon has been fetched.</summary>
        event EventHandler<string> FaviconReady;

        ImageSource Get(string description);
    }
}
