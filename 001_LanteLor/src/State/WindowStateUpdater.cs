/*
 * Wraps one WPF window of type T to show, minimize, hide, toggle or raise it. With no window
 * given, the first open window of type T in the application is used.
 */
using System.Linq;
using System.Windows;

namespace LanteLor.State
{
	public class WindowStateUpdater<T> where T : Window
	{
		protected T window;

		public WindowStateUpdater(T defaultWindow = null)
		{
			// If no window of type T is open, window stays null; GetCurrentState then returns
			// null, and ShowWindow and BringWindowToFront do nothing.
			window = defaultWindow ?? Application.Current.Windows.OfType<T>().FirstOrDefault();
		}

		public WindowState? GetCurrentState()
		{
			return window?.WindowState;
		}

		public void ToggleWindow()
		{
			// Only a Normal window is minimized; Minimized, Maximized or missing all lead to
			// ShowWindow.
			if(window?.WindowState == WindowState.Normal)
			{
				MinimizeWindow();
			}
			else
			{
				ShowWindow();
			}
		}

		public void ShowWindow()
		{
			if (window != null)
			{
				if (!window.IsVisible)
				{
					window.Show();
				}
				if (window.WindowState == WindowState.Minimized)
				{
					window.WindowState = WindowState.Normal;
				}
				window.Activate();
			}
		}

		public void MinimizeWindow(bool minimizeToTaskbar = false)
		{
			// A first call minimizes; calling again while already minimized hides the window,
			// unless minimizeToTaskbar is true.
			if (window?.WindowState == WindowState.Minimized && !minimizeToTaskbar)
			{
				window.Hide();
			}
			else
			{
				window.WindowState = WindowState.Minimized;
			}
		}

		public void BringWindowToFront()
		{
			if (window != null)
			{
				ShowWindow();
				// Toggling Topmost on and off lifts the window above others without leaving it
				// permanently on top.
				window.Topmost = true;  // important
				window.Topmost = false; // important
				window.Focus();         // important
			}
		}
	}
}
