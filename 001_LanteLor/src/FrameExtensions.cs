/*
 * Empties a Frame's back stack by removing entries until CanGoBack turns false.
 */
namespace LanteLor
{
    using System.Windows.Controls;

    public static class FrameExtensions
    {
        public static void ClearBackStack(this Frame frame)
        {
            while (frame.CanGoBack)
            {
                frame.RemoveBackEntry();
            }
        }
    }
}
