/*
 * Abstract single-field prompt that subclasses finish by supplying OnAction. On first load it
 * binds the view's NameTextBox to Text, blocks typed restricted characters, reverts pastes that
 * contain them, revalidates after every change and maps Enter and Escape to OK and Cancel. OK runs
 * OnAction and then closes; an exception is shown in an error sub-dialog while the dialog is still
 * awaited.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using NeatView.Misc;
using NeatView.Views;

// ReSharper disable RawStringCanBeSimplified

namespace NeatView.ViewModels
{
	public abstract class PromptDialogViewModel : DialogViewModel<PromptDialog>
	{
		public string ValidationErrorMessage
		{
			get => _validationErrorMessage;
			set
			{
				_validationErrorMessage = value;
				RaisePropertyChanged(() => ValidationErrorMessage);
			}
		}

		public string StatusMessage
		{
			get => _statusMessage;
			set
			{
				_statusMessage = value;
				RaisePropertyChanged(() => StatusMessage);
			}
		}

		public string Text
		{
			get => _text;
			set
			{
				_text = value;
				RaisePropertyChanged(() => Text);
			}
		}

		public override Type DialogControl => typeof(PromptDialog);

		public virtual string Header => "Please enter a value";

		public virtual string Watermark => NeatLoc.Get("NeatView.Prompt.Watermark");

		private bool IsError => !string.IsNullOrEmpty(ValidationErrorMessage);

		public ICommand CancelCommand => new RelayCommand(OnCancelCommand);

		/// <summary>
		/// OK is enabled only when Text has a non-whitespace character, there is no validation
		/// message and the dialog is not busy.
		/// </summary>
		public ICommand OkCommand => new DelegateCommand(() => OnOkCommand(), () => !string.IsNullOrWhiteSpace(Text) && !IsError && !IsBusy);

		protected abstract Task OnAction();

		/// <summary>
		/// Returning null means valid; the default rule rejects text that is empty after trimming,
		/// e.g. "   ".
		/// </summary>
		protected virtual string GetErrorDescription()
		{
			if (string.IsNullOrEmpty(Text?.Trim()))
			{
				return NeatLoc.Get("NeatView.Prompt.ValidationEmpty");
			}

			return null;
		}

		protected override Task OnReLoaded()
		{
			_textBox?.Focus();
			return Task.CompletedTask;
		}

		protected override async Task OnLoaded()
		{
			// The cast assumes the adopted Control is the PromptDialog view.
			var prompt = (PromptDialog)Control;

			prompt.Focusable = true;
			prompt.Focus();

			_textBox = prompt.NameTextBox;
			// The PropertyChanged trigger pushes each keystroke into Text, so OK's CanExecute
			// follows typing without losing focus.
			_textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text))
			{
				Source = this,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			});
			_textBox.PreviewTextInput += NameTextBoxOnPreviewTextInput;
			_textBox.PreviewKeyDown += NameTextBoxOnPreviewKeyDown;
			_textBox.TextChanged += NameTextBoxOnTextChanged;
			DataObject.AddPastingHandler(_textBox, OnPaste);
			_textBox.SelectAll();
			_textBox.Focus();
			await Task.CompletedTask;
		}

		/// <summary>
		/// Characters refused both when typed and when pasted.
		/// </summary>
		private readonly char[] _restrictedSymbols = { '[', ']', '/', '\\', '&', '~', '?', '*', '|', '<', '>', '"', ';', ':', ',', '+' };

		private bool _restrictedCharsPasted;
		private string _previousText = "";

		private void NameTextBoxOnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (OkCommand.CanExecute(null))
				{
					OkCommand.Execute(null);
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Escape)
			{
				if (CancelCommand.CanExecute(null))
				{
					CancelCommand.Execute(null);
					e.Handled = true;
				}
			}
		}

		private void NameTextBoxOnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Typed input containing any restricted character is rejected as a whole.
			if (e.Text.Any(c => _restrictedSymbols.Contains(c)))
			{
				e.Handled = true;
			}
		}

		private void NameTextBoxOnTextChanged(object sender, TextChangedEventArgs e)
		{
			// A paste flagged by OnPaste is undone here by restoring the text saved just before
			// the paste.
			if (_restrictedCharsPasted)
			{
				Text = _previousText;
				_restrictedCharsPasted = false;
			}

			ValidationErrorMessage = GetErrorDescription();
		}

		private void OnCancelCommand()
		{
			CloseDialog(false);
		}

		private async Task OnOkCommand()
		{
			IsBusy = true;
			try
			{
				await OnAction();
				await CloseDialog();
			}
			catch (Exception e)
			{
				// The error is shown only while WaitUntilClosed is pending; otherwise the
				// exception is dropped.
				if (IsDialogOpen)
				{
					GuiUtils.Invoke(() => Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(e)));
				}
			}
			finally
			{
				// The status is cleared and the busy flag reset whatever the outcome, which
				// re-enables OK.
				StatusMessage = null;
				IsBusy = false;
			}
		}

		private TextBox _textBox;

		private string _statusMessage;
		private string _text;
		private string _validationErrorMessage;

		private void OnPaste(object sender, DataObjectPastingEventArgs e)
		{
			// A paste with no readable text is cancelled outright; a paste with restricted
			// characters is allowed through and then reverted in NameTextBoxOnTextChanged.
			if (!ClipboardUtils.TryGetText(e.SourceDataObject, out var text))
			{
				e.CancelCommand();
			}
			else if (text.Any(c => _restrictedSymbols.Contains(c)))
			{
				_previousText = Text;
				_restrictedCharsPasted = true;
			}
		}
	}
}
