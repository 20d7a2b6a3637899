using System.Windows.Input;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services.AppInfo;
using CalvaLix.Views.Shell;

namespace CalvaLix.ViewModels.Shell {
    internal class AboutDialogViewModel : DialogViewModel<AboutDialog> {
        #region fields


      #endregion

        #region constructors and destructor

        #endregion

        #region properties and indexers

        public IAppInfoService AppInfoService { get; set; }

      #endregion

        #region methods

        #endregion

        #region (sub-)viewmodels

        public override string Title => Loc.Get(LocKeys.Shell.About_Title);

        public override object Icon => FlatIcon.Get("info");

        /// <summary>
        /// Falls back to "?" when AppInfoService is unassigned or its version is null, giving
        /// "Version ?".
        /// </summary>
        public string Version => "Version " + (AppInfoService?.Version ?? "?");

        public string Tagline => Loc.Get(LocKeys.Shell.About_Tagline);

        public string Copyright => Loc.Get(LocKeys.Shell.About_Copyright);

        public ICommand OpenWebsiteCommand {
            get {
                // The address is read through the localization table like the other texts, so it
                // can differ per language.
                return new DelegateCommand(() => BrowserHelpers.OpenWebsite(Loc.Get(LocKeys.Shell.About_WebsiteUrl)));
            }
        }

        public ICommand DismissCommand {
            get {
                return new DelegateCommand(() => {
                    CloseDialog(false);
                });
            }
        }

        #endregion
    }
}
