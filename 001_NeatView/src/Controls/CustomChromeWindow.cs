using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using NeatView.Interop;
using NeatView.Misc;

namespace NeatView.Controls;

/// <summary>
/// Borderless window whose caption buttons come from named template parts and whose maximize size
/// is set through a window hook.
/// </summary>
public class CustomChromeWindow : Window
{
	public static readonly DependencyProperty IsTitleHiddenProperty =
		DependencyProperty.Register(nameof(IsTitleHidden), typeof(bool), typeof(CustomChromeWindow),
			new PropertyMetadata(false));

	public static readonly DependencyProperty IsButtonsHiddenProperty =
		DependencyProperty.Register(nameof(IsButtonsHidden), typeof(bool), typeof(CustomChromeWindow),
			new PropertyMetadata(false));

	public static readonly DependencyProperty DialogIconProperty =
		DependencyProperty.Register(nameof(DialogIcon), typeof(object), typeof(CustomChromeWindow),
			new PropertyMetadata(null));

	public static readonly DependencyProperty IsFullScreenModeProperty =
		DependencyProperty.Register(nameof(IsFullScreenMode), typeof(bool), typeof(CustomChromeWindow),
			new PropertyMetadata(false, OnFullScrenModeChanged));

	public static readonly DependencyProperty ChromeCaptionHeightProperty =
		DependencyProperty.Register(nameof(ChromeCaptionHeight), typeof(double), typeof(CustomChromeWindow),
			new PropertyMetadata(Convert.ToDouble(0)));

	public static readonly DependencyProperty CaptionForegroundColorProperty =
		DependencyProperty.Register(nameof(CaptionForegroundColor), typeof(System.Windows.Media.Brush),
			typeof(CustomChromeWindow),
			new PropertyMetadata(null));

	private Button _closeButton;

	// Chrome caption buttons
	private Button _maximizeButton;
	private Button _minimizeButton;
	public double PreviousCaptionHeight;

	private WindowState _previousState;

	public static readonly DependencyProperty CustomShadowProperty =
		DependencyProperty.Register("CustomShadow", typeof(bool), typeof(CustomChromeWindow),
			new PropertyMetadata(false));

	private float scaleFactor;

	private HwndSource hwndSource;

	private const int WM_NCHITTEST = 0x0084;

	private const int WM_NCLBUTTONDOWN = 0x00A1;

	/// <summary>
	/// Returning this from WM_NCHITTEST makes Windows treat the point as the maximize button, which
	/// is what shows the Windows 11 snap layout flyout.
	/// </summary>
	private const int HTMAXBUTTON = 9;

	/// <summary>
	/// Gets or sets whether the snap layout handling is applied.
	/// </summary>
	public bool _attemptApplySnapLayout { get; set; }

	/// <summary>Gets or sets custom shadow for content area</summary>
	public bool CustomShadow
	{
		get => (bool)GetValue(CustomShadowProperty);
		set => SetValue(CustomShadowProperty, value);
	}

	public static readonly DependencyProperty PromoContentProperty = DependencyProperty.Register(
		nameof(PromoContent),
		typeof(object),
		typeof(CustomChromeWindow),
		new PropertyMetadata(default(object)));

	public object PromoContent
	{
		get => GetValue(PromoContentProperty);
		set => SetValue(PromoContentProperty, value);
	}

	[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
	private static extern IntPtr GlobalLock(IntPtr hMem);

	[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
	private static extern bool GlobalUnlock(IntPtr hMem);

	[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
	private static extern IntPtr GlobalFree(IntPtr hMem);

	public CustomChromeWindow()
	{
		// TryFindResource returns null when the key is missing, leaving the default style.
		Style = (Style)TryFindResource("CustomChromeWindowStyle");
	}

	/// <summary>Gets the underlying WM message window.</summary>
	public MsgWnd MsgWnd { get; protected set; }

	/// <summary>Gets item container for additional chrome elements</summary>
	public Grid AdditionalButtonsContainer { get; private set; }

	/// <summary>
	/// Gets or sets if window title will be hidden or not.
	/// </summary>
	public bool IsTitleHidden
	{
		get => (bool)GetValue(IsTitleHiddenProperty);
		set => SetValue(IsTitleHiddenProperty, value);
	}

	/// <summary>
	/// Gets or sets if window title buttons will be hidden or not.
	/// </summary>
	public bool IsButtonsHidden
	{
		get => (bool)GetValue(IsButtonsHiddenProperty);
		set => SetValue(IsButtonsHiddenProperty, value);
	}

	/// <summary>
	/// Gets or sets if custom window title icon.
	/// </summary>
	public object DialogIcon
	{
		get => GetValue(DialogIconProperty);
		set => SetValue(DialogIconProperty, value);
	}

	/// <summary>Gets or sets whether the window is in full screen mode.</summary>
	public bool IsFullScreenMode
	{
		get => (bool)GetValue(IsFullScreenModeProperty);
		set => SetValue(IsFullScreenModeProperty, value);
	}

		/// <summary>Gets or sets caption buttons foreground color</summary>
	public System.Windows.Media.Brush CaptionForegroundColor
	{
		get => (System.Windows.Media.Brush)GetValue(CaptionForegroundColorProperty);
		set => SetValue(CaptionForegroundColorProperty, value);
	}

	public double ChromeCaptionHeight
	{
		get => (double)GetValue(ChromeCaptionHeightProperty);
		set => SetValue(ChromeCaptionHeightProperty, value);
	}

	/// <summary>
	/// Hackish solution because the kickin' Windows kids are changing that DWM API every version
	/// ain't got time for that found why my window is off when maximizing with WindowState and a workaround
	/// here https://stackoverflow.com/a/5019504/7267659
	/// probably a job for hwnd host ether way this works but might be slow resizing doesn't optimize the windoproc at all
	/// might simply don't redraw on when window size changes so resizing make look laggy better check `RedrawWindow`:
	/// https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-redrawwindow
	/// </summary>
	public void CompatibilityMaximizedNoneWindow()
	{
		var WindowInteropHelper = new WindowInteropHelper(this);
		var windowHandle = WindowInteropHelper.Handle;
		var source = HwndSource.FromHwnd(windowHandle);
		source.AddHook(CompatibilityMaximizedNoneWindowProc);
	}

	[System.Runtime.InteropServices.DllImport("user32")]
	public static extern bool GetMonitorInfo(IntPtr hMonitor, Monitorinfo lpmi);

	[System.Runtime.InteropServices.DllImport("user32")]
	public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

	// More here: https://dotnet.academy/pinvoke/User32/MonitorFromWindow.html

	// Property key for tracking mouse over state
	private static System.Windows.DependencyPropertyKey s_uiElementIsMouseOverPropertyKey =
		(System.Windows.DependencyPropertyKey)typeof(System.Windows.UIElement).GetField("IsMouseOverPropertyKey",
			System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

	// Property key for tracking button pressed state
	private static System.Windows.DependencyPropertyKey s_buttonIsPressedPropertyKey =
		(System.Windows.DependencyPropertyKey)typeof(System.Windows.Controls.Primitives.ButtonBase).GetField(
			"IsPressedPropertyKey",
			System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		// The three caption buttons are required template parts; a template missing one fails here
		// when its Click handler is attached.
		RegisterMinimizeButton();
		RegisterMaximizeButton();
		RegisterCloseButton();

		AdditionalButtonsContainer =
			GetTemplateChild("PART_AdditionalChromeContentContainer") as Grid;
	}

	protected override void OnSourceInitialized(EventArgs e)
	{
		base.OnSourceInitialized(e);
		try
		{
			var source = PresentationSource.FromVisual(this);
			// E.g. M11 of 1.5 gives 144 DPI and scaleFactor 1.5, used to convert button sizes to
			// device pixels in hit testing. If this throws, snap layout handling stays off.
			var dpix = 96.0 * source.CompositionTarget.TransformToDevice.M11; // DPI, typically 96, 120 (?), 192
			scaleFactor = (float)(dpix / 96.0);
			this._attemptApplySnapLayout = true;
		}
		catch (Exception)
		{
		}

		// The hook needs the HWND, which first exists in OnSourceInitialized.
		CompatibilityMaximizedNoneWindow();
		MsgWnd = new MsgWnd(this);
		this.UpdateLayout();
	}

	private static void OnFullScrenModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
	{
		var window = (CustomChromeWindow)obj;
		window.ToggleFullScreen();
	}

	private void RegisterCloseButton()
	{
		_closeButton = (Button)GetTemplateChild("PART_WindowCaptionCloseButton");
		_closeButton.Click += (sender, args) => Close();
	}

	private void RegisterMaximizeButton()
	{
		_maximizeButton = (Button)GetTemplateChild("PART_WindowCaptionMaximizeButton");
		_maximizeButton.Click += (sender, args) =>
		{
			if (WindowState == WindowState.Normal)
				WindowState = WindowState.Maximized;
			else
				WindowState = WindowState.Normal;
		};
	}

	private void RegisterMinimizeButton()
	{
		_minimizeButton = (Button)GetTemplateChild("PART_WindowCaptionMinimizeButton");
		_minimizeButton.Click += (sender, args) => WindowState = WindowState.Minimized;
	}

	/// <summary>
	/// State and caption height are saved only when entering full-screen mode and restored when
	/// leaving it.
	/// </summary>
	private void ToggleFullScreen()
	{
		if (IsFullScreenMode)
		{
			_previousState = WindowState;
			PreviousCaptionHeight = ChromeCaptionHeight;
			ResizeMode = ResizeMode.NoResize;
		}

		// Going through Normal forces a fresh maximize, so the new min/max limits from the hook
		// are applied even if the window was already maximized.
		WindowState = WindowState.Normal;
		WindowState = IsFullScreenMode ? WindowState.Maximized : _previousState;
		// Both branches end with the window resizable.
		ResizeMode = ResizeMode.CanResize;
		ChromeCaptionHeight = IsFullScreenMode ? 0 : PreviousCaptionHeight;
	}

	private IntPtr CompatibilityMaximizedNoneWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
		ref bool handled)
	{
		// Build 22000 is the first Windows 11 build; snap layout handling applies only there.
		if (Environment.OSVersion.Version.Build >= 22000)
		{
			if (msg == WM_NCLBUTTONDOWN && _attemptApplySnapLayout)
			{
				if (IsMouseOverFromHook(lParam, _maximizeButton))
				{
					// Because hit testing reports HTMAXBUTTON, the WPF button receives no mouse
					// click, so Click is raised by hand.
					_maximizeButton.RaiseEvent(new(Button.ClickEvent));
				}
			}


			if (msg == WM_NCHITTEST && _attemptApplySnapLayout)
			{
				if (IsMouseOverFromHook(lParam, _maximizeButton))
				{
					// IsMouseOver and IsPressed are read-only, so their private keys are used to
					// keep hover and pressed visuals in step while the system owns that area.
					_maximizeButton.SetValue(s_uiElementIsMouseOverPropertyKey, true);
					handled = true;
					return new IntPtr(HTMAXBUTTON);
				}
				else
				{
					_maximizeButton.SetValue(s_uiElementIsMouseOverPropertyKey, false);
					var reset = _maximizeButton as System.Windows.Controls.Primitives.ButtonBase;
					reset?.SetValue(s_buttonIsPressedPropertyKey, false);
				}
			}
		}


		switch (msg)
		{
			// Limits the maximized window to the work area of the nearest monitor (flag 2), so a
			// borderless window does not cover the taskbar. E.g. a 1920x1080 monitor with a
			// 40-pixel bottom taskbar gives position 0,0 and size 1920x1040.
			case 0x0024: //WM_GETMINMAXINFO

				// In full-screen mode the default limits stay, so maximizing covers the whole
				// monitor.
				if (IsFullScreenMode) break;

				var mmi = (Minmaxinfo)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(Minmaxinfo));
				var monitor = MonitorFromWindow(hwnd, 0x00000002);

				if (monitor != IntPtr.Zero)
				{
					var monitorInfo = new Monitorinfo();
					GetMonitorInfo(monitor, monitorInfo);
					var rcWorkArea = monitorInfo.rcWork;
					var rcMonitorArea = monitorInfo.rcMonitor;
					mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left); //-8
					mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top); // 0
					mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left); // 1936 -16
					mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top); // 1057
					mmi.ptMaxTrackSize.x = mmi.ptMaxSize.x;
					mmi.ptMaxTrackSize.y = mmi.ptMaxSize.y;
				}

				// Written back and marked handled even when no monitor was found.
				System.Runtime.InteropServices.Marshal.StructureToPtr(mmi, lParam, true);

				handled = true;
				break;
		}


		return IntPtr.Zero;
	}

	private bool IsMouseOverFromHook(IntPtr lparam, FrameworkElement button)
	{
		// probably better to use GET_X_LPARM and GET_Y_LPARM macros 
		// the trick is easy and convention but there may be Default Per-Monitor V2 DPI Awareness issues
		// which is may reported for when overriding applicationhighdpimode
		// in that case NEED TO BE CAREFUL MOUSE POSITION MAY NOT ALIGN WITH ELEMENTS
		var x = (Int16)(lparam.ToInt32() & 0xFFFF);
		// lParam carries screen x and y as signed 16-bit words; the Int16 casts keep negative
		// coordinates on monitors left of or above the primary one.
		var y = (Int16)((lparam.ToInt32() >> 16) & 0xFFFF);
		var setpoint = button.PointToScreen(new(0, 0));
		// PointToScreen returns device pixels but ActualWidth is in DIPs, e.g. a 46-unit button at
		// scale 1.5 spans 69 pixels.
		return x >= setpoint.X && x <= setpoint.X + button.ActualWidth * scaleFactor && y >= setpoint.Y &&
			   y <= (setpoint.Y + button.ActualHeight * scaleFactor);
	}

	/// <summary>
	/// The memory is unlocked in finally; the handle itself is not freed here.
	/// </summary>
	private string ReadStringFromGlobalMemory(IntPtr hGlobal)
	{
		var ptr = GlobalLock(hGlobal);
		try
		{
			return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr) ?? string.Empty;
		}
		finally
		{
			GlobalUnlock(hGlobal);
		}
	}
}
