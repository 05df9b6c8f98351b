/*
 * Adds a way to empty a WPF Frame's back navigation history.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanteLor
{
    public static class FrameExtensions
    {
        public static void ClearBackStack(this Frame frame)
        {
            // Entries go one at a time, and an empty history is a no-op.
            while (frame.CanGoBack)
            {
                frame.RemoveBackEntry();
            }
        }
    }
}
