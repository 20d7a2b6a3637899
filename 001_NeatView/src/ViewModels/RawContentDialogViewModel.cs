/*
 * Hosts an arbitrary UIElement inside the view's ContentGrid: it is added on first load and the
 * grid is emptied when closing, and closing is never cancelled. StretchContent is exposed as given
 * at construction.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NeatView.Views;

namespace NeatView.ViewModels
{
	public class RawContentDialogViewModel : DialogViewModel<RawContentDialog>
	{
		private readonly UIElement _content;

		public RawContentDialogViewModel(UIElement content, bool stretchContent)
		{
			_content = content;
			StretchContent = stretchContent;
		}

		public bool StretchContent { get; private set; }

		protected override Task OnLoaded()
		{
			Dialog.ContentGrid.Children.Add(_content);
			return base.OnLoaded();
		}

		protected internal override Task OnClosing(CancelEventArgs args)
		{
			(_content as UserControl)?.SetValue(System.Windows.Controls.Control.BackgroundProperty, null);
			Dialog.ContentGrid.Children.Clear();

			return Task.CompletedTask;
		}
	}
}
