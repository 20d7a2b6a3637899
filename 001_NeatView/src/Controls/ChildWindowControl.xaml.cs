/*
 * Hosts a movable, resizable panel on a Canvas, snapping its position and size to a 16-unit grid
 * and reporting its final geometry. Init stores a ChildWindowLocationInfo and can apply its size
 * and position. The mouse handlers move or resize the control while the drag or resize flags are
 * set. Mouse-up writes the result back into that same info object and raises SizeLocationChanged.
 * Clicking the full-screen grip moves the hosted content into a dialog on the current tab overlay,
 * leaving a still image in its place until the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NeatView.Misc;
using NeatView.ViewModels;

namespace NeatView.Controls;

public sealed partial class ChildWindowControl
{
	/// <summary>
	/// Defaults to false and is passed to RawContentDialogViewModel when the content opens full
	/// screen.
	/// </summary>
	public static readonly DependencyProperty StretchWhenOpenFullScreenProperty =
		DependencyProperty.Register(nameof(StretchWhenOpenFullScreen), typeof(bool), typeof(ChildWindowControl),
			new PropertyMetadata(false));

	public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register(nameof(HeaderText),
		typeof(string),
		typeof(ChildWindowControl), new PropertyMetadata(null, OnHeaderTextChanged));

	private bool _isDragging;
	/// <summary>
	/// This is the anchor point in the control's own coordinates. While resizing, it moves forward
	/// each time a grid step is applied.
	/// </summary>
	private Point _clickPosition;
	private bool _isResizing;
	/// <summary>
	/// Step in device-independent units for snapping position and size, and for the resize
	/// threshold.
	/// </summary>
	private readonly int _gridSize = 16;
	/// <summary>
	/// Stays null until Init runs, and mouse-up after a drag or resize dereferences it, so Init
	/// must come first.
	/// </summary>
	private ChildWindowLocationInfo _info = null!;

	public ChildWindowControl()
	{
		InitializeComponent();
		this.MouseLeftButtonDown += Control_MouseLeftButtonDown;
		this.MouseLeftButtonUp += Control_MouseLeftButtonUp;
		this.MouseMove += Control_MouseMove;
	}

	public bool IsModelInitialized { get; private set; }

	public ChildWindowLocationInfo LocationInfo => _info;

	/// <summary>
	/// Receives the same _info instance, updated in place rather than copied.
	/// </summary>
	public event EventHandler<ChildWindowLocationInfo>? SizeLocationChanged;

	public bool StretchWhenOpenFullScreen
	{
		get { return (bool)GetValue(StretchWhenOpenFullScreenProperty); }
		set { SetValue(StretchWhenOpenFullScreenProperty, value); }
	}

	private static void OnHeaderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var self = d as ChildWindowControl;
		// Nonempty text reveals the header. Empty or null text leaves the header grid's visibility
		// as it was, though the title text is still overwritten below.
		if (!string.IsNullOrEmpty(e.NewValue as string))
		{
			if (self != null) self.HeaderGrid.Visibility = Visibility.Visible;
		}

		if (self != null) self.TitleText.Text = e.NewValue as string;
	}

	public string HeaderText
	{
		get { return (string)GetValue(HeaderTextProperty); }
		set { SetValue(HeaderTextProperty, value); }
	}

	public void ShowDialog(DialogViewModel dialogViewModel)
	{
		SubDialogOverlay.ShowStaticDialog(dialogViewModel);
	}

	/// <summary>
	/// With applyProperties false, only the info is stored. With true, the stored size and Canvas
	/// position are also pushed onto the control through GuiUtils.Invoke.
	/// </summary>
	public async void Init(ChildWindowLocationInfo info, bool applyProperties)
	{
		IsModelInitialized = true;
		_info = info;
		if (applyProperties)
			GuiUtils.Invoke(() =>
			{
				Height = _info.Height;
				Width = _info.Width;
				SetValue(Canvas.LeftProperty, _info.Left);
				SetValue(Canvas.TopProperty, _info.Top);
			});
	}

	public void ShiftHorizontally(double p)
	{
		SetValue(Canvas.LeftProperty, Canvas.GetLeft(this) + p);
	}

	private void Control_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (GuiUtils.IsPartOfControl(e.OriginalSource as DependencyObject, ShowFullScreenGrip)) OpenFullScreen();
	}

	private async void OpenFullScreen()
	{
		var s = CurrentTab.GetCurrentTabOverlay(this);
		var contentToShow = SubDialogOverlay.Content as UIElement;
		// Renders the overlay at 96 DPI into a bitmap whose size is truncated to whole pixels. It
		// is round-tripped through PNG so a static snapshot can stand in for the live content.
		var renderTargetBitmap = new RenderTargetBitmap((int)SubDialogOverlay.ActualWidth,
			(int)SubDialogOverlay.ActualHeight, 96, 96, PixelFormats.Pbgra32);
		renderTargetBitmap.Render(contentToShow);
		var pngImage = new PngBitmapEncoder();
		pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
		var image = new Image();
		using (var stream = new MemoryStream())
		{
			pngImage.Save(stream);
			// Saving leaves the position at the end; decoding reads from the start.
			stream.Position = 0;
			image.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
		}

		// The snapshot replaces the live element first, so that element has no parent here when
		// the dialog takes it. After the dialog's task completes, the element is put back.
		SubDialogOverlay.Content = image;
		await s.Overlay.ShowDialog(new RawContentDialogViewModel(contentToShow, StretchWhenOpenFullScreen));
		SubDialogOverlay.Content = contentToShow;
	}

	private void Control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		// Read before the flags are cleared, so geometry is saved and the event is raised only
		// after a real drag or resize.
		var changed = _isDragging || _isResizing;
		_isDragging = false;
		_isResizing = false;
		(sender as UserControl)?.ReleaseMouseCapture();

		// Removes every Line child of the parent canvas, not only ones added by this control.
		if (Parent is Canvas canvas) RemoveLines(canvas);

		if (changed)
		{
			_info.Height = Height;
			_info.Width = Width;
			_info.Left = Canvas.GetLeft(this);
			_info.Top = Canvas.GetTop(this);
			SizeLocationChanged?.Invoke(this, _info);
		}

		Cursor = null;
	}

	private void Control_MouseMove(object sender, MouseEventArgs e)
	{
		if (_isDragging)
		{
			Cursor = Cursors.SizeAll;
			var currentPosition = e.GetPosition(this);
			var deltaX = currentPosition.X - _clickPosition.X;
			var deltaY = currentPosition.Y - _clickPosition.Y;

			var newX = Canvas.GetLeft(this) + deltaX;
			var newY = Canvas.GetTop(this) + deltaY;
			// Example: left 100 plus delta 5 gives 105. 105 / 16 = 6.56, which rounds to 7, giving
			// 112. Math.Round rounds exact halves to even, so 8 / 16 = 0.5 snaps to 0.
			Canvas.SetLeft(this, _gridSize * (int)Math.Round((float)newX / _gridSize));
			Canvas.SetTop(this, _gridSize * (int)Math.Round((float)newY / _gridSize));
		}

		if (_isResizing)
		{
			Cursor = Cursors.SizeNWSE;
			var currentPosition = Mouse.GetPosition(this);
			var deltaX = currentPosition.X - _clickPosition.X;
			var deltaY = currentPosition.Y - _clickPosition.Y;

			// Ignores movement under one grid step on both axes. Once a step is reached, the
			// anchor moves to the current point, so the next delta counts from there.
			if (Math.Abs(deltaX) >= _gridSize || Math.Abs(deltaY) >= _gridSize)
			{
				_clickPosition = currentPosition;
			}
			else
			{
				return;
			}

			// Clamps to MinWidth and MinHeight before snapping.
			var widthWithMargin = Width + deltaX > MinWidth ? Width + deltaX : MinWidth;
			var heightWithMargin = Height + deltaY > MinHeight ? Height + deltaY : MinHeight;

			// Example: width 200 plus delta 17 gives 217. 217 / 16 = 13.56, which rounds to 14,
			// giving 224.
			Width = _gridSize * (int)Math.Round((float)widthWithMargin / _gridSize);
			Height = _gridSize * (int)Math.Round((float)heightWithMargin / _gridSize);
		}
	}

	private void DrawLines(Canvas canvas)
	{
		var step = _gridSize;
		var actualHeight = (int)canvas.ActualHeight;
		var actualWidth = (int)canvas.ActualWidth;
		var numberOfHorizontalLines = actualHeight / step;
		var numberOfVeritcalLines = actualWidth / step;
		double x;
		var y = x = 0;

		for (var i = 0; i <= numberOfHorizontalLines; i++)
		{
			canvas.Children.Add(GetLine(0, y, canvas.ActualWidth, y));
			y += step;
		}

		for (var i = 0; i <= numberOfVeritcalLines; i++)
		{
			canvas.Children.Add(GetLine(x, 0, x, canvas.ActualHeight));
			x += step;
		}
	}

	private void RemoveLines(Panel canvas)
	{
		foreach (var line in canvas.Children.OfType<Line>().ToList()) canvas.Children.Remove(line);
	}

	private static Line GetLine(double x1, double y1, double x2, double y2)
	{
		var line = new Line
		{
			Visibility = Visibility.Visible,
			StrokeThickness = 1,
			Stroke = Brushes.Black,
			StrokeDashArray =
			[
				2, 2
			],
			X1 = x1,
			X2 = x2,
			Y1 = y1,
			Y2 = y2,
			Opacity = 0.025,
		};
		Panel.SetZIndex(line, -20);
		return line;
	}

	private void ChildWindowControl_OnMouseEnter(object sender, MouseEventArgs e)
	{
		ControlButtons.Visibility = Visibility.Visible;
	}

	private void ChildWindowControl_OnMouseLeave(object sender, MouseEventArgs e)
	{
		// Hidden rather than Collapsed keeps the buttons' layout space when the pointer leaves.
		ControlButtons.Visibility = Visibility.Hidden;
	}
}
