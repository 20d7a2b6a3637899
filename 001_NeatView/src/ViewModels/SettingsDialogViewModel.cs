/*
 * This generic dialog view model adds an IsVisible flag, which raises a change notification only
 * when its value actually changes.
 */
using System.Windows.Controls;

namespace NeatView.ViewModels
{
	public class SettingsDialogViewModel<T> : DialogViewModel<T> where T : UserControl
	{
		#region Public Properties

		public bool IsVisible
		{
			get { return this._isVisible; }
			set
			{
				if (value == this._isVisible)
					return;

				this._isVisible = value;
				RaisePropertyChanged(() => this.IsVisible);
			}
		}

		#endregion


		#region Non-Public Data Members


		bool _isVisible;

		#endregion
	}
}
