/*
 * Drives the main window's page frame, its menu row and its activation, on top of the protected
 * window and the show, minimize and fallback raise methods of WindowStateUpdater. Page changes go
 * through mainFrame. When the page being left carries ExcludeFromPageNavHistoryAttribute,
 * SetNavigation subscribes frame events so the next completed navigation drops that page from the
 * back stack. A Navigated, NavigationFailed or NavigationStopped event then removes those handlers
 * again. HideMenuButton and ShowMenuButton share one saved row height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using LanteLor.Attributes;
using static LanteLor.Components.NavigationFlyout;
using LanteLor.Models;
using LanteLor.State;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace LanteLor.State
{
    public class MainWindowStateUpdater : WindowStateUpdater<MainWindow>, INavigationService
    {
        private static readonly ILog _logger = LogManager.GetLogger<MainWindowStateUpdater>();
        
        /// <summary>
        /// Row height saved by HideMenuButton for ShowMenuButton to restore; NaN until the first
        /// hide.
        /// </summary>
        private double _mainNavigationGridRowHeight = double.NaN;

        private readonly IWin32Wrapper _win32Wrapper;
        
        
        /// <summary>
        /// The base constructor falls back to the first open MainWindow when incomingWindow is
        /// null.
        /// </summary>
        public MainWindowStateUpdater(MainWindow incomingWindow, IWin32Wrapper win32Wrapper) : base(incomingWindow)
        {
            _win32Wrapper = win32Wrapper;
        }
        

        /// <summary>
        /// Shows and restores the window first, then tries the Win32 route to make it the
        /// foreground window; a zero handle or any exception falls back to
        /// BringWindowToFrontDeprecated.
        /// </summary>
        public void BringWindowToFront()
        {
            if (window == null)
            {
                return;
            }

            ShowWindow();

            try
            {
                var thisWindowPointer = new WindowInteropHelper(window).Handle;
                // WindowInteropHelper gives a zero handle while no native window exists yet, so
                // there is nothing to pass to SetForegroundWindow.
                if (thisWindowPointer != IntPtr.Zero)
                {
                    var foregroundWindow = _win32Wrapper.GetForegroundWindow();
                    var foregroundThread =
                        _win32Wrapper.GetWindowThreadProcessId(foregroundWindow, out uint foregroundProcess);
                    var thisApplicationThread = _win32Wrapper.GetCurrentThreadId();
                    var isThreadInputAttached = false;

                    // When another thread owns the foreground window, this thread's input is
                    // attached to that thread around the SetForegroundWindow call, then detached.
                    if (foregroundThread != thisApplicationThread)
                    {
                        isThreadInputAttached = _win32Wrapper.AttachThreadInput(thisApplicationThread,
                            foregroundThread, bAttach: true);
                        _win32Wrapper.SetForegroundWindow(thisWindowPointer);
                        // Setting Topmost and clearing it at once lifts the window above others
                        // without leaving it pinned on top.
                        window.Topmost = true;
                        window.Topmost = false;

                        // Detaches only when the attach reported success, so a failed attach is
                        // not undone a second time.
                        if (isThreadInputAttached)
                        {
                            _win32Wrapper.AttachThreadInput(thisApplicationThread, foregroundThread, bAttach: false);
                        }
                    }
                    else
                    {
                        _win32Wrapper.SetForegroundWindow(thisWindowPointer);
                        window.Topmost = true;
                        window.Topmost = false;
                    }

                    window.Activate();
                    window.Focus();
                }
                else
                {
                    BringWindowToFrontDeprecated();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the Win32 calls is logged as a warning rather than rethrown.
                _logger.Warn($"Error attatching to thread: {ex.Message}");
                BringWindowToFrontDeprecated();
            }

           
        }

        public void HideFlyout()
        {
            window.flyout.Hide();
        }

        /// <summary>
        /// Returning early when the row is already collapsed keeps a second hide from saving 0.
        /// With a height of 48, the first call saves 48 and sets 0, a second call does nothing, and
        /// ShowMenuButton sets 48 again.
        /// </summary>
        public void HideMenuButton()
        {
            if (window.NavigationGridRow.Height == 0)
            {
                return;
            }

            _mainNavigationGridRowHeight = window.NavigationGridRow.Height;
            window.NavigationGridRow.Height = 0;
            window.flyoutButton.IsTabStop = false;
        }

        /// <summary>
        /// Restores the saved height and puts the flyout button back in the tab order.
        /// </summary>
        public void ShowMenuButton()
        {
            window.NavigationGridRow.Height = _mainNavigationGridRowHeight;
            window.flyoutButton.IsTabStop = true;
        }
        
        /// <summary>
        /// Clears history before navigating, so the page that is being replaced is not left as a
        /// back entry.
        /// </summary>
        public void SetNavigationAndClearBackStack(Page newPage)
        {
            window.mainFrame.ClearBackStack();
            window.mainFrame.Navigate(newPage);
        }

        /// <summary>
        /// The old content is read before Navigate replaces it. Handlers are attached only when
        /// that page is excluded from history.
        /// </summary>
        public void SetNavigation(Page newPage)
        {
            var oldContent = window.mainFrame.Content;
            window.mainFrame.Navigate(newPage);
            if (ShouldExcludeFromNavHistory(oldContent))
            {
                SubscribeNavigationEventHandlers();
            }
        }

        /// <summary>
        /// When the frame cannot go back and no factory is given, nothing happens.
        /// </summary>
        public void NavigateToPreviousPage(Func<Page> getFallbackPage = null)
        {
            if (window.mainFrame.CanGoBack)
            {
                window.mainFrame.GoBack();
            }
            else if (getFallbackPage != null)
            {
                // If we don't have anywhere in the page stack where we can go back to,
                // we'll set the page content to a new instance of the supplied fallback page
                window.mainFrame.Navigate(getFallbackPage());
            }
        }

        /// <summary>
        /// Minimizes before navigating. With the default argument, a window that is already
        /// minimized is hidden instead.
        /// </summary>
        public void NavigateToPreviousPageAndMinimize(Func<Page> getFallbackPage = null)
        {
            MinimizeWindow();
            NavigateToPreviousPage(getFallbackPage);
        }
        
        /// <summary>
        /// Null content gives false. The attribute is looked up on the runtime type, and one
        /// inherited from a base class counts too.
        /// </summary>
        private bool ShouldExcludeFromNavHistory(object frameContent)
        {
            return frameContent != null && Attribute.GetCustomAttribute(frameContent.GetType(),
                       typeof(ExcludeFromPageNavHistoryAttribute)) != null;
        }
        
        /// <summary>
        /// Covers failed and stopped navigations, so the handlers do not stay attached and strip a
        /// back entry from a later, unrelated navigation.
        /// </summary>
        private  void MainFrame_CleanupEventHandlers(object sender, EventArgs e)
        {
            UnsubscribeNavigationEventHandlers();
        }

        /// <summary>
        /// Runs for the first completed navigation after SetNavigation subscribed. RemoveBackEntry
        /// drops the newest journal entry, which is the excluded page just left.
        /// </summary>
        private void MainFrame_Navigated(object sender, NavigationEventArgs e)
        {
            if (window.mainFrame.CanGoBack)
            {
                // We always want the "back" page to be the one we're coming from, otherwise, 
                // You can wind up going back using Alt + Left Arrow to a page that looks like
                // your current page, confusing people. To work around this, we remove the
                // back entry from the frame if there is one
                window.mainFrame.RemoveBackEntry();
            }
            
            // We will prevent infinite loops by unsubscribing from these events after any navigation attempt
            // https://stackoverflow.com/questions/23279614/wpf-page-navigation-navigationservice-share

            UnsubscribeNavigationEventHandlers();
        }

        /// <summary>
        /// Paired with UnsubscribeNavigationEventHandlers; each handler added here is removed
        /// there.
        /// </summary>
        private void SubscribeNavigationEventHandlers()
        {
            window.mainFrame.Navigated += MainFrame_Navigated;
            window.mainFrame.NavigationFailed += MainFrame_CleanupEventHandlers;
            window.mainFrame.NavigationStopped += MainFrame_CleanupEventHandlers;
        }

        /// <summary>
        /// Removing a delegate that is not subscribed does nothing, so this may run from several
        /// events in turn.
        /// </summary>
        private void UnsubscribeNavigationEventHandlers()
        {
            window.mainFrame.Navigated -= MainFrame_Navigated;
            window.mainFrame.NavigationFailed -= MainFrame_CleanupEventHandlers;
            window.mainFrame.NavigationStopped -= MainFrame_CleanupEventHandlers;
        }
    }
}
