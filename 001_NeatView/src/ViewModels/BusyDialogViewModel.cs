using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels;

public class BusyDialogViewModel : DialogViewModel<BusyDialog> {
    private bool _allowToCancel;
 
    /// <summary>
    /// Starts true, so every close attempt is cancelled until Close runs.
    /// </summary>
    private bool _preventClosing = true;
#region PROPERTIES

    public BusyDialogViewModel(string title = null) {
        Title = title;
    }

    /// <summary>
    /// A new command is built on each read. It closes with false and does not check AllowToCancel.
    /// </summary>
    public ICommand CancelCommand => new DelegateCommand(() => Close(false));

    public Task TaskToWait { get; set; }
    /// <summary>
    /// Closes with true once the task finishes, also when it faults or is cancelled. With no task,
    /// the dialog stays open until Close or cancel.
    /// </summary>
    protected override async Task OnLoaded() {

        if (TaskToWait != null) {
            try {
                await TaskToWait;
            } finally {
                await Close();
            }
        }
    }

    public bool AllowToCancel {
        get => _allowToCancel;
        set {
            if (value == _allowToCancel) return;
            _allowToCancel = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Get-only, so it is set only by the constructor.
    /// </summary>
    public override string Title { get; }

#endregion

    protected internal override Task OnClosing(CancelEventArgs args) {
        if (_preventClosing) {
            args.Cancel = true;
        }
        base.OnClosing(args);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clears the flag first so OnClosing lets this close through.
    /// </summary>
    public async Task Close(bool result = true) {
        _preventClosing = false;
        await CloseDialog(result);
        // after window is closed we need to give a bit time to it
        await Task.Delay(50);
    }
}
