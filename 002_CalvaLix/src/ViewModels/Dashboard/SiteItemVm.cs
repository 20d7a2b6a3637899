/*
 * Wraps one Site model so the dashboard list can bind to it, passing most values straight through
 * and adding display text for the last check time, the check interval, the response time and the
 * status code. Nothing is cached: every getter reads the model again. When the model changes, the
 * owner must call RaiseAllChanged so bindings re-read. The favicon refreshes separately through
 * RaiseFaviconChanged, because RaiseAllChanged does not include it.
 */
using System;
using GalaSoft.MvvmLight;
using CalvaLix.Common.Localization;
using CalvaLix.Models.Sites;
using CalvaLix.Services.Favicons;

namespace CalvaLix.ViewModels.Dashboard
{
    /// <summary>
    /// Thin view-model wrapper over the Site model so the UI can bind to it.
    /// </summary>
    public class SiteItemVm : ViewModelBase
    {
        private readonly Site m_site;
        private readonly IFaviconService m_favicons;

        public SiteItemVm(Site model, IFaviconService favicons = null)
        {
            // A null model is rejected here because every property below dereferences Model
            // without a check.
            m_site = model ?? throw new ArgumentNullException(nameof(model));
            m_favicons = favicons;
        }

        public Site Model => m_site;
        public string Id => Model.Id;
        /// <summary>
        /// A blank or whitespace-only name falls back to the URL, so the list never shows an empty
        /// title.
        /// </summary>
        public string Name => string.IsNullOrWhiteSpace(Model.Name) ? Model.Url : Model.Name;
        public string Url => Model.Url;
        public int IntervalSeconds => Model.IntervalSeconds;
        public bool IsPaused => Model.IsPaused;
        public SiteStatus LastStatus => Model.LastStatus;
        /// <summary>
        /// Converted to local time because LastCheckedRelative subtracts it from DateTime.Now,
        /// which is local.
        /// </summary>
        public DateTime? LastCheckedAt { get { return Model.LastCheckedAt?.ToLocalTime(); } }
        public int? LastResponseTimeMs => Model.LastResponseTimeMs;
        public int? LastStatusCode => Model.LastStatusCode;
        public string LastError => Model.LastError;

        /// <summary>
        /// Looked up through the service on every read; it is null when no favicon service was
        /// passed to the constructor.
        /// </summary>
        public System.Windows.Media.ImageSource Favicon => m_favicons?.Get(Model.Url);

        /// <summary>
        /// Separate from RaiseAllChanged, so a favicon that finishes loading can refresh only the
        /// icon binding.
        /// </summary>
        public void RaiseFaviconChanged()
        {
            RaisePropertyChanged(nameof(Favicon));
        }

        public string LastCheckedRelative
        {
            get
            {
                var when = LastCheckedAt;
                if (when == null)
                {
                    return string.Empty;
                }
                // A timestamp in the future gives a negative delta, which is below 5 and reads as
                // "just now". For example, a check 90 s ago is not under 60 seconds but is 1.5
                // minutes, so it shows the minutes text with 1.
                var delta = DateTime.Now - when.Value;
                if (delta.TotalSeconds < 5)
                {
                    return Loc.Get("Dashboard_LastChecked_JustNow");
                }
                if (delta.TotalSeconds < 60)
                {
                    return Loc.Get("Dashboard_LastChecked_Seconds", (int)delta.TotalSeconds);
                }
                if (delta.TotalMinutes < 60)
                {
                    return Loc.Get("Dashboard_LastChecked_Minutes", (int)delta.TotalMinutes);
                }
                if (delta.TotalHours < 24)
                {
                    return Loc.Get("Dashboard_LastChecked_Hours", (int)delta.TotalHours);
                }
                return Loc.Get("Dashboard_LastChecked_Days", (int)delta.TotalDays);
            }
        }

        public string IntervalText
        {
            get
            {
                // Integer division truncates, so 5400 s is below 86400 and shows as 1 hour. 90 s
                // shows as 1 minute. Zero or negative values take the seconds branch.
                var sec = IntervalSeconds;
                if (sec < 60)
                {
                    return Loc.Get("Dashboard_List_IntervalSeconds", sec);
                }
                if (sec < 3600)
                {
                    return Loc.Get("Dashboard_List_IntervalMinutes", sec / 60);
                }
                if (sec < 86400)
                {
                    return Loc.Get("Dashboard_List_IntervalHours", sec / 3600);
                }
                return Loc.Get("Dashboard_List_IntervalDays", sec / 86400);
            }
        }

        /// <summary>
        /// Empty when no response time has been recorded, so the cell stays blank instead of
        /// showing "0 ms".
        /// </summary>
        public string ResponseTimeText => LastResponseTimeMs == null
            ? string.Empty
            : string.Format("{0} ms", LastResponseTimeMs.Value);

        public string StatusCodeText => LastStatusCode == null
            ? string.Empty
            : string.Format("HTTP {0}", LastStatusCode.Value);

        /// <summary>
        /// Raises the derived text properties next to their sources, because those getters depend
        /// on the same model fields. IntervalSeconds, Model and Favicon are not raised here.
        /// </summary>
        public void RaiseAllChanged()
        {
            RaisePropertyChanged(nameof(Id));
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(Url));
            RaisePropertyChanged(nameof(IntervalText));
            RaisePropertyChanged(nameof(IsPaused));
            RaisePropertyChanged(nameof(LastStatus));
            RaisePropertyChanged(nameof(LastCheckedAt));
            RaisePropertyChanged(nameof(LastCheckedRelative));
            RaisePropertyChanged(nameof(LastResponseTimeMs));
            RaisePropertyChanged(nameof(ResponseTimeText));
            RaisePropertyChanged(nameof(LastStatusCode));
            RaisePropertyChanged(nameof(StatusCodeText));
            RaisePropertyChanged(nameof(LastError));
        }
    }
}
