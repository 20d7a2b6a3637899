/*
 * Wraps another dialog view model in a titled frame, borrowing its Title and Icon and showing it
 * inside the frame's sub-dialog on load. Closes propagate both ways: the inner Closed event closes
 * the frame, and closing the frame first closes the inner dialog or cancels.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels
{
	public class TitledDialogViewModel : DialogViewModel<TitledDialog>
	{
		private readonly DialogViewModel _dialogViewModel;

		public TitledDialogViewModel(DialogViewModel dialogToShow, bool showCloseButton = false)
		{
			_dialogViewModel = dialogToShow;
			// The subscription makes an inner close also close this frame, carrying the inner
			// DialogResult.
			_dialogViewModel.Closed += DialogViewModelOnClosed;
			ShowCloseButton = showCloseButton;
		}
		public override string Title => _dialogViewModel.Title;

		public override object Icon => _dialogViewModel.Icon;

		public bool ShowCloseButton { get; }

		private void DialogViewModelOnClosed(object sender, EventArgs e)
		{
			CloseDialog(_dialogViewModel.DialogResult);
		}

		protected internal override Task OnClosing(CancelEventArgs args)
		{
			// The inner dialog's PreventClose also blocks closing the frame.
			if (_dialogViewModel.PreventClose)
			{
				args.Cancel = true;
				return Task.CompletedTask;
			}

			// The inner dialog is closed with result false and the same args, so a cancel in its
			// OnClosing also cancels the frame.
			if (!_dialogViewModel.IsClosed) return _dialogViewModel.CloseDialog(args, result: false);

			return Task.CompletedTask;
		}

		protected override Task OnLoaded()
		{
			Dialog.SubDialog.ShowStaticDialog(_dialogViewModel);
			// The icon element is collapsed when the inner dialog supplies no icon.
			if (Icon == null) Dialog.Icon.Visibility = Visibility.Collapsed;
			return base.OnLoaded();
		}
	}
}
