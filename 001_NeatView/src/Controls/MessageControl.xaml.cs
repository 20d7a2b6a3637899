/*
 * Shows a list of UiMessage items and can hide itself when that list is empty. When AutoHide is
 * false, the control stays visible. When it is true, the control collapses while Items is null or
 * has no elements. Visibility is rechecked when Items is replaced, when AutoHide changes and, for
 * collections that raise change notifications, on each collection change.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls;

public sealed partial class MessageControl
{
	public static readonly DependencyProperty ItemsProperty =
		DependencyProperty.Register(nameof(Items), typeof(IEnumerable<UiMessage>), typeof(MessageControl),
			new PropertyMetadata(null, OnItemsChanged));

	public static readonly DependencyProperty AutoHideProperty =
		DependencyProperty.Register(nameof(AutoHide), typeof(bool), typeof(MessageControl),
			new PropertyMetadata(false, OnAutoHideChanged));

	/// <summary>
	/// Defaults to 390.
	/// </summary>
	public static readonly DependencyProperty MessageWidthProperty =
		DependencyProperty.Register(nameof(MessageWidth), typeof(double), typeof(MessageControl),
			new PropertyMetadata(390d));

	public MessageControl()
	{
		InitializeComponent();
	}

	public IEnumerable<UiMessage> Items
	{
		get => (IEnumerable<UiMessage>)GetValue(ItemsProperty);
		set => SetValue(ItemsProperty, value);
	}

	public bool AutoHide
	{
		get => (bool)GetValue(AutoHideProperty);
		set => SetValue(AutoHideProperty, value);
	}

	public double MessageWidth
	{
		get => (double)GetValue(MessageWidthProperty);
		set => SetValue(MessageWidthProperty, value);
	}

	private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var c = (MessageControl)d;
		// Moves the change subscription from the old collection to the new one, so the old one no
		// longer triggers updates. A plain enumerable without notifications is checked only when
		// it is assigned.
		if (e.OldValue is INotifyCollectionChanged oldObs) oldObs.CollectionChanged -= c.OnCollectionChanged;
		if (e.NewValue is INotifyCollectionChanged newobs) newobs.CollectionChanged += c.OnCollectionChanged;
		c.UpdateVisibility();
	}

	private static void OnAutoHideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var c = (MessageControl)d;
		c.UpdateVisibility();
	}

	private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		UpdateVisibility();
	}

	private void UpdateVisibility()
	{
		if (!AutoHide)
		{
			Visibility = Visibility.Visible;
			return;
		}

		// Any() enumerates Items on each check.
		var hasItems = Items != null && Items.Any();

		Visibility = hasItems ? Visibility.Visible : Visibility.Collapsed;
	}
}
