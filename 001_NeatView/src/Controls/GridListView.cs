/*
 * Extends ListView with item-aware mouse handling and header scroll syncing. Double-clicks and
 * left-button presses that land on a ListViewItem run ItemDblClickCommand or ItemClickCommand,
 * passing the mouse event args. A right-button press on an item selects it and opens a new context
 * menu built from ItemContextMenu, with the item's data as the command parameter. The standard
 * ContextMenuOpening path is suppressed according to the two Prevent flags, and once the template
 * is applied the headers ScrollViewer follows the main ScrollViewer's horizontal offset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.Misc;
using MenuItem = NeatView.Misc.MenuItem;

namespace NeatView.Controls
{
	/// <summary>
	///     Implements a ListView with a grid view.
	/// </summary>
	public class GridListView : ListView
	{
		/// <summary>
		/// Menu entries shown on a right-click over an item; while this is null, the right-button
		/// handling is switched off.
		/// </summary>
		public static readonly DependencyProperty ItemContextMenuProperty
			= DependencyProperty.Register("ItemContextMenu", typeof(List<MenuItem>),
				typeof(GridListView), new PropertyMetadata(null));
		public List<MenuItem> ItemContextMenu
		{
			get => (List<MenuItem>)GetValue(ItemContextMenuProperty);
			set => SetValue(ItemContextMenuProperty, value);
		}


		public static readonly DependencyProperty ItemClickCommandProperty
			= DependencyProperty.Register("ItemClickCommand", typeof(ICommand),
				typeof(GridListView), new PropertyMetadata(null));
		public ICommand ItemClickCommand
		{
			get => (ICommand)GetValue(ItemClickCommandProperty);
			set => SetValue(ItemClickCommandProperty, value);
		}


		/// <summary>
		/// When true, items never open their own ContextMenu through ContextMenuOpening.
		/// </summary>
		public static readonly DependencyProperty PreventItemContextMenuProperty
			= DependencyProperty.Register("PreventItemContextMenu", typeof(bool),
				typeof(GridListView), new PropertyMetadata(false));
		public bool PreventItemContextMenu
		{
			get => (bool)GetValue(PreventItemContextMenuProperty);
			set => SetValue(PreventItemContextMenuProperty, value);
		}


		public static readonly DependencyProperty ItemDblClickCommandProperty
			= DependencyProperty.Register("ItemDblClickCommand", typeof(ICommand),
				typeof(GridListView), new PropertyMetadata(null));
		public ICommand ItemDblClickCommand
		{
			get => (ICommand)GetValue(ItemDblClickCommandProperty);
			set => SetValue(ItemDblClickCommandProperty, value);
		}


		/// <summary>
		/// ItemDblClickCommand receives the MouseButtonEventArgs, not the item; base handling runs
		/// whether or not an item was hit.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			ListViewItem item = GuiUtils.FindParent<ListViewItem>(
				(DependencyObject)e.OriginalSource);

			if (item != null)
			{
				// there is an item under the mouse
				ItemDblClickCommand?.Execute(e);
			}

			base.OnMouseDoubleClick(e);
		}


		/// <summary>
		/// When true, suppresses every context menu that ContextMenuOpening would otherwise allow,
		/// including an item's own menu.
		/// </summary>
		public static readonly DependencyProperty PreventContextMenuProperty
			= DependencyProperty.Register("PreventContextMenu", typeof(bool),
				typeof(GridListView), new PropertyMetadata(false));
		public bool PreventContextMenu
		{
			get => (bool)GetValue(PreventContextMenuProperty);
			set => SetValue(PreventContextMenuProperty, value);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="GridListView" /> class.
		/// </summary>
		public GridListView()
		{
			ContextMenuOpening += OnContextMenuOpening;
		}


		/// <summary>
		/// Called if the context menu is to be opened.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ContextMenuEventArgs"/> instance containing the event data.</param>
		private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var frameworkElement = e.OriginalSource as FrameworkElement;
			ListViewItem item = GuiUtils.FindParent<ListViewItem>(frameworkElement);

			// Over an item with no ContextMenu, or with PreventItemContextMenu set, the event is
			// handled and nothing opens. Over an item with its own menu, the else branch still
			// applies, so PreventContextMenu also blocks that menu. Away from any item, only
			// PreventContextMenu matters.
			if (item != null && (item.ContextMenu == null || PreventItemContextMenu))
			{
				// there is an item under the mouse without an allowed context menu
				e.Handled = true;
			}
			else if (PreventContextMenu)
			{
				e.Handled = true;
			}
		}


		/// <summary>
		/// This is a preview handler, so the command runs before the ListView's own click handling,
		/// including selection.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			ListViewItem item = GuiUtils.FindParent<ListViewItem>(
				(DependencyObject)e.OriginalSource);

			if (item != null)
			{
				// there is an item under the mouse
				ItemClickCommand?.Execute(e);
			}

			base.OnPreviewMouseLeftButtonDown(e);
		}


		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
		{
			// With no menu list, the method returns before base handling runs.
			if (ItemContextMenu == null)
			{
				return;
			}

			ListViewItem item = GuiUtils.FindParent<ListViewItem>(
				(DependencyObject)e.OriginalSource);

			if (item != null)
			{
				// there is an item under the mouse

				foreach (MenuItem menuitem in ItemContextMenu)
				{
					// The shared MenuItem objects are updated in place, so every entry's command
					// gets the data of the most recently right-clicked item.
					menuitem.CommandParameter = item.DataContext;
				}

				//select the item under the mouse
				SelectedIndex = Items.IndexOf(item.DataContext);
				// build menu:
				var menu = new ContextMenu();
				// A new ContextMenu is created on each click, placed at the item and opened at
				// once, separately from the ContextMenuOpening path.
				menu.ItemsSource = ItemContextMenu;
				menu.PlacementTarget = item;
				menu.IsOpen = true;
			}

			base.OnPreviewMouseRightButtonDown(e);
		}


		#region Sync headers and main ScrollViewer scrolling

		private ScrollViewer _mainScrollViewer = null;
		private ScrollViewer _headersScrollViewer = null;

		/// <summary>
		/// Both template parts are optional; without PART_ScrollViewer no syncing is wired up.
		/// </summary>
		public override void OnApplyTemplate()
		{
			_mainScrollViewer = this.GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
			_headersScrollViewer = this.GetTemplateChild("PART_HeadersScrollViewer") as ScrollViewer;

			if (_mainScrollViewer != null)
			{
				_mainScrollViewer.ScrollChanged += _mainScrollViewer_ScrollChanged;
			}
			base.OnApplyTemplate();
		}

		void _mainScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// With no headers ScrollViewer the comparison is true, but the ?. call does nothing.
			// Otherwise the header is moved only when its offset actually differs.
			if (_headersScrollViewer?.HorizontalOffset != _mainScrollViewer.HorizontalOffset)
			{
				_headersScrollViewer?.ScrollToHorizontalOffset(_mainScrollViewer.HorizontalOffset);
			}
		}
		#endregion
	}
}
