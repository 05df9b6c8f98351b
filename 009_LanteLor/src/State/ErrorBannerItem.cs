/*
 * Abstract base for banner messages: anyone can read severity, title and body, but only subclasses
 * can set them, so each concrete banner fixes its own content.
 */
using LanteLor.Models;

namespace LanteLor.State
{
    public abstract class ErrorBannerItem
    {
        private BannerSeverity _severity;
        public BannerSeverity Severity { get => _severity; protected set => _severity = value; }
        private string _title;
        public string Title { get => _title; protected set => _title = value; }
        private string _body;
        public string Body { get => _body; protected set => _body = value; }
    }
}
