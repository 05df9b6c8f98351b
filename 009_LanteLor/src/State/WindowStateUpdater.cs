/*
 * Gives a generic base for controlling one WPF window of type T: reading its state, showing,
 * minimizing, hiding and raising it. The window is fixed at construction, either the one passed in
 * or the first open window of type T. It may be null, and GetCurrentState, ToggleWindow,
 * ShowWindow and BringWindowToFrontDeprecated check for that.
 */
using System.Linq;
using System.Windows;

namespace LanteLor.State
{
    public class WindowStateUpdater<T> where T : Window
    {
        /// <summary>
        /// Shared with subclasses, which act on the same window.
        /// </summary>
        protected T window;

        /// <summary>
        /// The search runs once, so a matching window opened later is not picked up.
        /// </summary>
        public WindowStateUpdater(T defaultWindow = null)
        {
            window = defaultWindow ?? System.Windows.Application.Current.Windows.OfType<T>().FirstOrDefault();
        }

        public WindowState? GetCurrentState()
        {
            return window?.WindowState;
        }
        
        /// <summary>
        /// Normal minimizes. Maximized and Minimized both go to ShowWindow, which restores only
        /// Minimized, so a maximized window stays maximized.
        /// </summary>
        public void ToggleWindow()
        {
            switch (window?.WindowState)
            {
                case null:
                    return;
                case WindowState.Normal:
                    MinimizeWindow();
                    break;
                default:
                    ShowWindow();
                    break;
            }
        }

        public void ShowWindow()
        {
            if (window == null)
            {
                return;
            }

            // A hidden window is shown before its state is changed and before it is activated.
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

        /// <summary>
        /// On a Normal window the first call minimizes it, and a second call on the now minimized
        /// window hides it. Passing true always just minimizes.
        /// </summary>
        public void MinimizeWindow(bool minimizeToTaskbar = false)
        {
            if (minimizeToTaskbar || (window?.WindowState ?? WindowState.Normal) !=
                WindowState.Minimized)
            {
                window.WindowState = WindowState.Minimized;
            }
            else
            {
                window.Hide();
            }
        }

        /// <summary>
        /// Raises the window without Win32 calls. MainWindowStateUpdater uses it as its fallback.
        /// </summary>
        public void BringWindowToFrontDeprecated()
        {
            if (window!= null)
            {
               ShowWindow();
               window.Topmost = true;
               window.Topmost = false;
               window.Focus();
            }
        }
    }
}
