/*
 * Backs the chrome content: it holds the popup and notifications view models and tracks whether
 * Settings is open. Closing Settings pushes a ShowDashboardNotification through TriggerService
 * rather than clearing IsSettingsOpen itself.
 */
using GalaSoft.MvvmLight;
using NeatView.Misc;
using System.Windows.Input;
using CalvaLix.Common.Services;
using CalvaLix.Requests.Notifications.Shell;

namespace CalvaLix.ViewModels.Chrome;

public class ChromeContentVm : ViewModelBase
{
    private bool _isSettingsOpen;

    public ChromeContentVm(ChromePopupVm chromePopupVm, NotificationsViewModel notificationsViewModel)
    {
        ChromePopup = chromePopupVm;
        Notifications = notificationsViewModel;
    }

    /// <summary>
    /// This is a settable property, and while it is null the close command does nothing.
    /// </summary>
    public ITriggerService TriggerService { get; set; }
    public ChromePopupVm ChromePopup { get; }
    public NotificationsViewModel Notifications { get; }

    /// <summary>True when the user has opened the full-window Settings tab.</summary>
    public bool IsSettingsOpen
    {
        get => _isSettingsOpen;
        set
        {
            // Unchanged values return early, so no PropertyChanged is raised.
            if (value == _isSettingsOpen) return;
            _isSettingsOpen = value;
            RaisePropertyChanged(nameof(IsSettingsOpen));
        }
    }

    /// <summary>
    /// Each read of this property creates a new command instance.
    /// </summary>
    public ICommand CloseSettingsCommand =>
        new DelegateCommand(ExecuteCloseSettingsCommand);

    private void ExecuteCloseSettingsCommand()
    {
        TriggerService?.Push(new ShowDashboardNotification());
    }
}
