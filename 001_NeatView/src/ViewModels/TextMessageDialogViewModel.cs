/*
 * Message-box style dialog showing a message, a button set and an icon mapped from MessageBoxImage
 * to a named FlatIcon. Each of the three button commands sets Result according to ButtonsType and
 * closes. Loaded is raised on first load, the point after which members that touch the view, such
 * as OverrideButtonTitles, can reach its buttons.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using NeatView.Controls;
using NeatView.Views;

namespace NeatView.ViewModels
{
	public class TextMessageDialogViewModel : DialogViewModel<TextMessageBoxDialog>
	{
		private readonly MessageBoxImage _image;

		public TextMessageDialogViewModel(string message, MessageBoxButton buttonsType, MessageBoxImage image)
		{
			Message = message;
			ButtonsType = buttonsType;
			_image = image;
		}

		public event EventHandler Loaded;

		/// <summary>
		/// Keeps its default, MessageBoxResult.None, if the dialog closes without a button press.
		/// </summary>
		public MessageBoxResult Result { get; private set; }

		public MessageBoxButton ButtonsType { get; }

		public string Message { get; private set; }

		public override object Icon => GetDefaultImage(_image);

		public ICommand FirstButtonCommand => new RelayCommand(OnFirstButtonClicked);

		public ICommand SecondButtonCommand => new RelayCommand(OnSecondButtonClicked);

		public ICommand ThirdButtonCommand => new RelayCommand(OnThirdButtonClicked);

		public override Type DialogControl => typeof(TextMessageBoxDialog);

		/// <summary>
		/// Error and Stop share Hand's value, Information shares Asterisk's and Warning shares
		/// Exclamation's, so those map too; None and any other value fall back to the info icon.
		/// </summary>
		private static object GetDefaultImage(MessageBoxImage msImage)
		{
			switch (msImage)
			{
				case MessageBoxImage.Hand:
					return FlatIcon.Get("ExclamationMarkIcon");
				case MessageBoxImage.Asterisk:
					return FlatIcon.Get("InfoIcon");
				case MessageBoxImage.Question:
					return FlatIcon.Get("QuestionIcon");
				case MessageBoxImage.Exclamation:
					return FlatIcon.Get("WarningIcon");
			}
			return FlatIcon.Get("InfoIcon");
		}

		protected override Task OnLoaded()
		{
			Loaded?.Invoke(this, EventArgs.Empty);
			return base.OnLoaded();
		}

		private void OnFirstButtonClicked()
		{
			// The first button means OK for OK and OKCancel, and Yes for YesNo and YesNoCancel.
			if (ButtonsType == MessageBoxButton.OK || ButtonsType == MessageBoxButton.OKCancel)
			{
				Result = MessageBoxResult.OK;
			}
			else
			{
				Result = MessageBoxResult.Yes;
			}
			CloseDialog();
		}

		private void OnSecondButtonClicked()
		{
			// The second button means Cancel only for OKCancel, otherwise No.
			Result = ButtonsType == MessageBoxButton.OKCancel ? MessageBoxResult.Cancel : MessageBoxResult.No;
			CloseDialog();
		}

		/// <summary>
		/// Null or empty titles leave that button's content unchanged; Dialog must already hold the
		/// view.
		/// </summary>
		public void OverrideButtonTitles(string firstButtonTitle = null, string secondButtonTitle = null, string thirdButtonTitle = null)
		{
			if (!string.IsNullOrEmpty(firstButtonTitle))
			{
				Dialog.FirstButton.Content = firstButtonTitle;
			}
			if (!string.IsNullOrEmpty(secondButtonTitle))
			{
				Dialog.SecondButton.Content = secondButtonTitle;
			}
			if (!string.IsNullOrEmpty(thirdButtonTitle))
			{
				Dialog.ThirdButton.Content = thirdButtonTitle;
			}
		}

		protected internal override Task OnClosing(CancelEventArgs args)
		{
			return Task.CompletedTask;
		}

		private void OnThirdButtonClicked()
		{
			// The third button always means Cancel.
			Result = MessageBoxResult.Cancel;
			CloseDialog();
		}
	}
}
