/*
 * Settings dialog whose Items list is the flat list of pages that the tab control shows. Parent
 * pages expand their children inline into that list. Expanding inserts a parent's children right
 * after it and collapsing removes them. RefreshMarginsMap records an indentation per page type
 * that grows with nesting depth. OpenSubPage expands the owning parent before selecting a page.
 * When the dialog closes, each page currently in Items is closed in turn, and failures are only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels
{
    public abstract class SettingsPageViewModel : DialogViewModel<SettingsTabView>
    {
        private DialogViewModel _selectedItem;

        protected SettingsPageViewModel()
        {
            Margins = new Dictionary<string, int>();
        }

        public ILogger<SettingsPageViewModel> Logger { get; set; }

        public IDictionary<string, int> Margins { get; }

        public ObservableCollection<DialogViewModel> Items { get; protected set; }

        public DialogViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Null is ignored so the selection is never cleared, and assigning the same
                // instance again raises no notification.
                if (ReferenceEquals(_selectedItem, value) || value == null)
                    return;

                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public ICommand ToggleExpandCollapse => new DelegateCommand<ParentSettingsDialogViewModel>(OnToggleExpandCollapse);

        public override object Icon => FlatIcon.Get("SettingsIcon");

        public override string Title => NeatLoc.Get("NeatView.Settings.Header");

        protected void RefreshMarginsMap(ObservableCollection<DialogViewModel> items, int margin)
        {
            foreach (var dialogViewModel in items)
            {
                // Keyed by type name, so pages of the same type share the last margin written.
                // Starting at 0 gives 0 for top-level pages, 20 for their children and 40 for
                // grandchildren.
                Margins[dialogViewModel.GetType().FullName] = margin;

                if (dialogViewModel is ParentSettingsDialogViewModel view)
                {
                    RefreshMarginsMap(view.Items, margin + 20);
                }
            }
        }

        public ICommand OpenSubPage => new DelegateCommand<DialogViewModel>(OnOpenSubPage);

        private void OnOpenSubPage(DialogViewModel obj)
        {
            // Only pages nested under a parent are handled; a top-level page leaves the selection
            // unchanged.
            var parent = GetParent(Items, obj);

            if (parent == null)
            {
                return;
            }

            if (!parent.IsExpanded)
            {
                // Expanding first puts the child into Items so the IndexOf below can find it.
                OnToggleExpandCollapse(parent);
            }

            // Math.Max turns a -1 from a page still missing from Items into the first tab.
            Dialog.TabControl.SelectedIndex = Math.Max(0, Items.IndexOf(obj));
        }

        private ParentSettingsDialogViewModel GetParent(ObservableCollection<DialogViewModel> items, DialogViewModel child)
        {
            foreach (var view in items.OfType<ParentSettingsDialogViewModel>())
            {
                // Depth-first search: a direct match returns this parent, otherwise nested parents
                // are searched, so the nearest owning parent is returned.
                var res = view.Items.Contains(child) ? view : GetParent(view.Items, child);

                if (res != null)
                {
                    return res;
                }
            }

            return null;
        }

        protected internal override Task OnClosing(CancelEventArgs args)
        {
            foreach (var viewModel in Items)
            {
                try
                {
                    // Errors are caught per page so one failing page does not stop the rest from
                    // closing.
                    viewModel.CloseDialog(true);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Dispose setting page");
                }
            }
            return Task.CompletedTask;
        }

        private void OnToggleExpandCollapse(ParentSettingsDialogViewModel dlg)
        {
            dlg.IsExpanded = !dlg.IsExpanded;

            if (dlg.IsExpanded)
            {
                // Children are inserted in reverse at one fixed index, which keeps their order.
                // For A,B,C at index 3, C goes in, then B pushes it down, then A, giving A,B,C.
                var index = Items.IndexOf(dlg) + 1;

                foreach (var viewModel in dlg.Items.Reverse())
                {
                    Items.Insert(index, viewModel);
                }
            }
            else
            {
                // Removal goes by instance and covers this parent's direct children.
                foreach (var viewModel in dlg.Items)
                {
                    Items.Remove(viewModel);
                }
            }
        }
    }
}
