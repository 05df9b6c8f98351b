/*
 * Page navigation and window control for a WPF shell: set pages, go back with an optional fallback
 * page factory, minimize, and show or hide the menu and flyout.
 */
using System;
using System.Windows.Controls;

namespace LanteLor.State
{
    public interface INavigationService
    {
        void HideFlyout();

        void HideMenuButton();

        void ShowMenuButton();

        void SetNavigation(Page newPage);

        void NavigateToPreviousPage(Func<Page> getFallbackPage = null);

        void NavigateToPreviousPageAndMinimize(Func<Page> getFallbackPage = null);

        void MinimizeWindow(bool minimizeToTaskbar = false);

        void SetNavigationAndClearBackStack(Page newPage);
    }
}
