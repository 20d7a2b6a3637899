/*
 * Runs a multi-page wizard inside a dialog. ShowPage shows each page in the sub-dialog overlay and
 * awaits its result. It then moves forward through NextPage, moves back through a stack of
 * accepted pages, or closes the wizard. Back and Cancel both close the page with false, and the
 * _navigateBack flag tells the loop which one was meant.
 */
namespace NeatView.ViewModels;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Misc;
using Views;

public abstract class WizardContext : GalaSoft.MvvmLight.ViewModelBase
{
    public WizardViewModel WizardDialog { get; set; }
}

public class WizardViewModel : DialogViewModel<WizardView>
{
    private readonly WizardPageDialogViewModel _initialPage;
    private WizardPageDialogViewModel           _currentPage;
    /// <summary>
    /// Pages that returned true, most recent on top; Back pops from here.
    /// </summary>
    private readonly System.Collections.Generic.Stack<WizardPageDialogViewModel>
                                                _historyPages;
    private bool                                _navigateBack;
    private bool                                _disableNavigateBack;
    private bool                                _disableCancel;
    private bool                                _hideTitle;

    public WizardViewModel(WizardPageDialogViewModel initialPage)
    {
        _initialPage = initialPage;
        _historyPages = new System.Collections.Generic.Stack<WizardPageDialogViewModel>();
    }

    public ICommand NavigateBackCommand
    {
        // A new command is built on each read, and its enabled state is re-queried through
        // CommandManager.
        get { return new DelegateCommand(OnNavigateBack, OnCanNavigateBack); }
    }

    public ICommand CancelCommand
    {
        get { return new DelegateCommand(OnCancel, () => !_disableCancel); }
    }

    public bool HideTitle
    {
        get { return _hideTitle; }
        set
        {
            if (value == _hideTitle) return;
            _hideTitle = value;
            RaisePropertyChanged(nameof(HideTitle));
        }
    }

    public WizardPageDialogViewModel CurrentPage 
    {
        get { return _currentPage; }
        set
        {
            _currentPage = value;
            RaisePropertyChanged(nameof(CurrentPage));
        }
    }

    protected override Task OnLoaded()
    {
        // This is not awaited, so the page loop keeps running after OnLoaded has returned its
        // completed task.
        ShowPage(_initialPage);
        return Task.CompletedTask;
    }

    protected internal override Task OnClosing(System.ComponentModel.CancelEventArgs args)
    {
        if (CurrentPage?.IsDialogOpen ?? false)
        {
            // The false result makes the ShowPage loop clear CurrentPage and close the wizard,
            // unless Back was requested.
            CurrentPage.CloseDialog(false);
        }
        return Task.CompletedTask;
    }

    #region Navigation

    private async Task ShowPage(WizardPageDialogViewModel page)
    {
        CurrentPage = page;

        while (CurrentPage != null)
        {
            await Dialog.SubDialogOverlay.ShowDialog(CurrentPage, isCancelable: true);
            // A false result with _navigateBack set means Back: the last accepted page is shown
            // again and the flag is cleared.
            if (!CurrentPage.DialogResult && _navigateBack)
            {
                CurrentPage = _historyPages.Pop();
                _navigateBack = false;
                continue;
            }
            if (!CurrentPage.DialogResult)
            { 
                CurrentPage = null;
                CloseDialog(false);
                continue;
            }

            // Forward: the accepted page is remembered and its NextPage followed. A null next page
            // closes the wizard with true, and the loop ends.
            _historyPages.Push(CurrentPage);
            CurrentPage = (WizardPageDialogViewModel)CurrentPage.NextPage;
            if (CurrentPage == null)
            { 
                // Finish page
                CloseDialog(true);
            }
        }
    }

    /// <summary>
    /// These flags are one-way; nothing shown resets them.
    /// </summary>
    public void DisableNavigateBack()
    {
        _disableNavigateBack = true;
    }

    public void DisableCancel()
    {
        _disableCancel = true;
    }

    private void OnCancel()
    {
        CurrentPage.CloseDialog(false);
    }

    private void OnNavigateBack()
    {
        CurrentPage.CloseDialog(false);
        _navigateBack = true;
    }

    private bool OnCanNavigateBack()
    {
        // This guards Pop in ShowPage, which throws on an empty stack.
        return _historyPages.Count > 0 && !_disableNavigateBack;
    }
    #endregion Navigation
}
