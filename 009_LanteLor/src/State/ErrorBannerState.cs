/*
 * Keeps banner items in separate warning and error lists, each starting empty; the setters replace
 * a whole list and accept null as is.
 */
using System.Collections.Generic;

namespace LanteLor.State
{
    public class ErrorBannerState
    {
        private List<ErrorBannerItem> _warningItems = new List<ErrorBannerItem>();
        public List<ErrorBannerItem> WarningItems { get => _warningItems; set => _warningItems = value; }
        private List<ErrorBannerItem> _errorItems = new List<ErrorBannerItem>();
        public List<ErrorBannerItem> ErrorItems { get => _errorItems; set => _errorItems = value; }
    }
}
