/*
 * Shows an error message: either the given text, or the static ErrorMessageService's friendly text
 * for an exception, and in both cases a localized generic text when none is available. Its send
 * command uploads the latest log tagged with the source, shows a confirmation sub-dialog and
 * closes, or sets IsError when any step throws.
 */
using System;
using System.Windows.Input;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels
{
	public class ErrorMessageDialogViewModel : DialogViewModel<ErrorMessageDialog>
	{
		private readonly string _source;
		private bool _isError;

		public ErrorMessageDialogViewModel(string message, string source = "Generic")
		{
			_source = source;
			Message = message ?? NeatLoc.Get("NeatView.ErrorDialog.SomethingWentWrong");
		}

		public ErrorMessageDialogViewModel(Exception ex, string source = "Generic")
		{
			_source = source;
			// Falls back to the generic text both when no service is set and when the service
			// returns null.
			Message = ErrorMessageService?.GetFriendlyText(ex) ?? NeatLoc.Get("NeatView.ErrorDialog.SomethingWentWrong");
		}

		public string Message { get; }

		/// <summary>
		/// A static property shared by every instance; HasServiceHandler reports whether it is set.
		/// </summary>
		public static IErrorMessageService ErrorMessageService { get; set; }

		public bool IsError
		{
			get => _isError;
			private set
			{
				if (value == _isError) return;
				_isError = value;
				RaisePropertyChanged(nameof(IsError));
			}
		}

		public bool HasServiceHandler => ErrorMessageService != null;

		public ICommand SendLatestLogCommand => new DelegateCommand(OnSendLatestLogCommand);

		private async void OnSendLatestLogCommand()
		{
			try
			{
				IsBusy = true;
				// Cleared before each attempt, so a retry starts without the previous failure
				// flag.
				IsError = false;
				await ErrorMessageService.SendLatestLog(_source);
				await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.Information(NeatLoc.Get("NeatView.ErrorDialog.ReportSent")));

				CloseDialog();
			}
			catch (Exception)
			{
				// Any exception, from the upload or from the confirmation dialog, leaves this
				// dialog open with IsError set.
				IsError = true;
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
