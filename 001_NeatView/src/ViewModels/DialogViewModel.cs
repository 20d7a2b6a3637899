/*
 * Base view model for dialogs. LoadedCommand adopts the hosting UserControl, hooks Enter and
 * Escape to the optional subclass commands, and runs OnLoaded on the first load and OnReLoaded on
 * later ones. Closing goes through a cancellable OnClosing hook, then completes the handle that
 * WaitUntilClosed awaits, sets IsClosed and raises Closed. WaitUntilClosed must run before
 * CloseDialog for the awaiting task to finish, because otherwise _handle is still null and only
 * IsClosed and Closed take effect. Per-property validation messages are kept here and exposed
 * through INotifyDataErrorInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NeatView.Controls;
using NeatView.Misc;

namespace NeatView.ViewModels
{
	public abstract class DialogViewModel : ViewModelBase, INotifyDataErrorInfo, INeatLocListener
	{
		/// <summary>
		/// Maps each property name to its distinct messages; RemoveError drops a key once its list
		/// becomes empty.
		/// </summary>
		private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
		/// <summary>
		/// Each WaitUntilClosed call replaces this; TrySetResult lets repeated closes complete it
		/// without throwing.
		/// </summary>
		private TaskCompletionSource<bool> _handle;
		private bool _isBusy;

		protected DialogViewModel()
		{
			// Registered at construction so that a language change raises PropertyChanged for
			// Title.
			NeatLoc.AddListener(this);
		}

		void INeatLocListener.OnLanguageChanged()
		{
			RaisePropertyChanged(nameof(Title));
		}

		/// <summary>
		/// Both key commands are null by default; when both stay null, OnLoadedInternal attaches no
		/// key handler and does not focus the control.
		/// </summary>
		protected virtual ICommand EscCommand { get; } = null;

		protected virtual ICommand EnterCommand { get; } = null;

		public SubDialogOverlay Overlay { get; set; }

		public SubDialogOverlayWithPanes OverlayWithPanes { get; set; }

		public bool IsDialogOpen { get; private set; }

		public UserControl Control { get; private set; }

		protected bool IsLoaded { get; private set; }

		public abstract Type DialogControl { get; }

		public bool IsClosed { get; private set; }

		/// <summary>
		/// Here is stored the result of the last CloseDialog call.
		/// </summary>
		public bool DialogResult { get; private set; }

		/// <summary>
		/// When true, both CloseDialog overloads return at once, and TitledDialogViewModel cancels
		/// its own close on it.
		/// </summary>
		public bool PreventClose { get; set; }

		public System.Windows.Controls.Primitives.Popup RelatedPopup { get; set; }

		public virtual string Title => string.Empty;

		public virtual object Icon => null;

		public ICommand LoadedCommand => new RelayCommand<RoutedEventArgs>(OnLoadedInternal);

		public ICommand CloseCommand => new RelayCommand(() => CloseDialog());

		public event EventHandler<EventArgs> Closed;

		private void OnLoadedInternal(RoutedEventArgs args)
		{
			// The control is adopted when none is held yet, or when the event comes from a control
			// of the same type as the held one; a Loaded event from any other type keeps the
			// current Control.
			if (Control == null || Control.GetType() == args.OriginalSource.GetType())
			{
				Control = args.OriginalSource as UserControl;

				if ((EnterCommand != null || EscCommand != null) && Control != null)
				{
					Control.PreviewKeyDown += ControlOnPreviewKeyDown;
					Control.Focusable = true;
					Control.Focus();
				}
			}
			// OnLoaded runs exactly once, on the first Loaded event, and every later Loaded event
			// calls OnReLoaded instead.
			if (IsLoaded) OnReLoaded();
			else
			{
				IsLoaded = true;
				OnLoaded();
			}
		}

		private void ControlOnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// A key is acted on only when IsFocused agrees and the command can execute; Handled
			// stops further routing of that key.
			if (e.Key == Key.Return && EnterCommand != null && IsFocused() && EnterCommand.CanExecute(null))
			{
				e.Handled = true;
				EnterCommand.Execute(null);
			}
			else if (e.Key == Key.Escape && EscCommand != null && IsFocused() && EscCommand.CanExecute(null))
			{
				e.Handled = true;
				EscCommand.Execute(null);
			}
		}

		/// <summary>
		/// The default is true only while Control itself holds focus, not one of its children;
		/// subclasses can widen the test.
		/// </summary>
		protected virtual bool IsFocused()
		{
			return Control.IsFocused;
		}

		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				_isBusy = value;
				RaisePropertyChanged(nameof(IsBusy));
				// Makes WPF re-query CanExecute, so commands gated on IsBusy, such as the prompt's
				// OkCommand, enable and disable at once.
				GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
			}
		}

		/// <summary>
		/// Steps: PreventClose, then OnClosing may cancel, then the result is stored, the awaiting
		/// handle is completed and Closed is raised.
		/// </summary>
		public async Task CloseDialog(bool result = true)
		{
			if (PreventClose) return;

			var args = new CancelEventArgs();
			await OnClosing(args);
			if (args.Cancel) return;

			DialogResult = result;
			_handle?.TrySetResult(true);
			OnClosed();
		}

		/// <summary>
		/// Takes the caller's args, so a cancel set in this dialog's OnClosing stays visible to the
		/// caller; TitledDialogViewModel passes its own args here.
		/// </summary>
		public async Task CloseDialog(CancelEventArgs args, bool result = true)
		{
			if (PreventClose) return;

			await OnClosing(args);
			if (args.Cancel) return;

			DialogResult = result;
			_handle?.TrySetResult(true);
			OnClosed();
		}

		protected internal virtual Task OnClosing(CancelEventArgs args)
		{
			return Task.CompletedTask;
		}

		protected virtual Task OnReLoaded()
		{
			return Task.CompletedTask;
		}

		protected virtual Task OnLoaded()
		{
			return Task.CompletedTask;
		}

		public async Task WaitUntilClosed()
		{
			// IsDialogOpen is true only while this await is pending; PromptDialogViewModel reads
			// it to decide whether to show errors.
			_handle = new TaskCompletionSource<bool>();
			IsDialogOpen = true;
			await _handle.Task;
			IsDialogOpen = false;
		}

		public async Task WaitUntilLoaded()
		{
			// Polls every 50 ms and never finishes if the control never loads.
			while (!IsLoaded)
			{
				await Task.Delay(50);
			}
		}

		private void OnClosed()
		{
			IsClosed = true;
			Closed?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
		}

		#region INotifyDataErrorInfo
		public virtual bool RefreshErrors()
		{
			return true;
		}

		public virtual IEnumerable GetErrors(string propertyName)
		{
			// A null, empty or unknown name gives an empty sequence, so errors for the whole
			// object are never reported.
			if (string.IsNullOrEmpty(propertyName) || !_errors.ContainsKey(propertyName)) return Enumerable.Empty<string>();
			return _errors[propertyName];
		}

		/// <summary>
		/// Only lists that are non-null and non-empty count.
		/// </summary>
		public virtual bool HasErrors => _errors.Any(kv => kv.Value != null && kv.Value.Count > 0);

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		protected void AddError(string propertyName, string error)
		{
			// Adding a message that is already present changes nothing and raises no event.
			if (!_errors.ContainsKey(propertyName)) _errors[propertyName] = new List<string>();

			if (!_errors[propertyName].Contains(error))
			{
				_errors[propertyName].Add(error);
				RaiseErrorsChanged(propertyName);
			}
		}

		protected void RemoveError(string propertyName, string error)
		{
			if (_errors.ContainsKey(propertyName) && _errors[propertyName].Contains(error))
			{
				_errors[propertyName].Remove(error);
				if (_errors[propertyName].Count == 0) _errors.Remove(propertyName);
				RaiseErrorsChanged(propertyName);
			}
		}

		protected void ClearErrors(string propertyName)
		{
			if (_errors.ContainsKey(propertyName))
			{
				_errors.Remove(propertyName);
				RaiseErrorsChanged(propertyName);
			}
		}

		protected void ClearAllErrors()
		{
			// The keys are copied before Clear so that ErrorsChanged can still be raised for each
			// property that had errors.
			var propNames = _errors.Keys.ToList();
			_errors.Clear();

			foreach (var propName in propNames)
			{
				RaiseErrorsChanged(propName);
			}
		}

		private void RaiseErrorsChanged(string propertyName)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
			// HasErrors is re-raised with every error change so bindings to it stay current.
			RaisePropertyChanged(nameof(HasErrors));
		}
		#endregion
	}
}
