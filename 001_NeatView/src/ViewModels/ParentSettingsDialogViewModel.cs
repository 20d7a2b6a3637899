/*
 * Groups child dialog view models under a title looked up from a localization key and tracks
 * whether the group is expanded. The parameterless constructor starts with an empty collection and
 * no key.
 */
using System.Collections.ObjectModel;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels
{
	public class ParentSettingsDialogViewModel : DialogViewModel<ParentSettingsPageDialog>
	{
		private bool _isExpanded;
		private readonly string _titleLocKey;

		public ParentSettingsDialogViewModel()
		{
			Items = new ObservableCollection<DialogViewModel>();
		}

		public ParentSettingsDialogViewModel(string titleLocKey, ObservableCollection<DialogViewModel> items)
		{
			_titleLocKey = titleLocKey;
			// The caller's collection is stored itself, so changes the caller makes to it appear
			// in Items.
			Items = items;
		}

		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				if (value == _isExpanded) return;
				_isExpanded = value;
				RaisePropertyChanged(nameof(IsExpanded));
			}
		}

		/// <summary>
		/// A null key is looked up as an empty string; the lookup runs on each read, so a language
		/// change gives the new text.
		/// </summary>
		public override string Title => NeatLoc.Get(_titleLocKey ?? string.Empty);

		public ObservableCollection<DialogViewModel> Items { get; }
	}
}
